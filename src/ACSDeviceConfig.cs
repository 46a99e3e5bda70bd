/*
 * Holds one ACS device's settings, a connection config listed under Address and a simulation flag,
 * with defaults set on construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

using Aurora.Api;
using Aurora.Api.Devices;

using PropertyTools.DataAnnotations;

namespace AuroraACS;
public class ACSDeviceConfig : IDeviceConfig
{
    [Category("Address")]
    public IConnConfig ConnConfig { get; set; }

    [DisplayName("Simulation Mode (this device)")]
    public bool IsSimul { get; set; } = false;

    public ACSDeviceConfig()
    {
        // Defaults to a socket connection, so ConnConfig has a value before any caller reads it.
        ConnConfig = new SocketConnConfig();
    }

    public static ACSDeviceConfig GetDeviceConfig()
    {
        return new ACSDeviceConfig();
    }
}
