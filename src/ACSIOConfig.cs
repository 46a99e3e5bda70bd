/*
 * Holds the settings for one ACS I/O device: the I/O kind, the controller array names used for
 * Beckhoff-type I/O, the bit and board counts that size the port words, the failure limit, and the
 * per-bit address lists whose Value flags ACSIO refreshes from each read.
 */
using Aurora.Api;
using PropertyTools.DataAnnotations;
using System.Collections.Generic;

namespace AuroraACS
{
    public class AddrInfo : Aurora.View.NotifyPropertyChangedBase
    {
        public int Port { get; set; } //      0 ~ 255
        public int Bit { get; set; } //         0 ~ 7 ( 0 ~ IO_COUNT - 1 )
        public string Name { get; set; }
        public int AlarmCode { get; set; }
        public int StableTime { get; set; } = 0;
        public int Timeout { get; set; } = 5000;
        [Browsable(false)]
        public bool Value { get => _Value; set => SetProperty(ref _Value, value); }
        private bool _Value;
    }

    public class ACSIOConfig : IDeviceConfig
    {
        public IConnConfig ConnConfig { get; set; }
        public eIOType Type { get; set; }

        [VisibleBy(nameof(Type), eIOType.BeckHoff)]
        public string InputIOName { get; set; } = "ECAT_IN";

        [VisibleBy(nameof(Type), eIOType.BeckHoff)]
        public string OutputIOName { get; set; } = "ECAT_OUT";

        public int IO_COUNT { get; set; } = 8;

        public int IO_INPUT_BOARD_NUM { get; set; } = 6;

        public int IO_OUTPUT_BOARD_NUM { get; set; } = 6;

        /// <summary>
        /// 최대 실패 횟수
        /// </summary>
        public int RetryCount = 5;

        public List<AddrInfo> InputList { get; set; }
        public List<AddrInfo> OutputList { get; set; }

        public ACSIOConfig()
        {
            // Property initializers run first, so capacity is 8 * 6 = 48 for each list; the lists
            // start empty.
            this.InputList = new List<AddrInfo>(IO_COUNT * IO_INPUT_BOARD_NUM);
            this.OutputList = new List<AddrInfo>(IO_COUNT * IO_OUTPUT_BOARD_NUM);
            ConnConfig = null;
        }
    }
}
