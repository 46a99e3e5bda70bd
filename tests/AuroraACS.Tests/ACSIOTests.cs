/*
 * Tests ACSIO on top of a connected ACSDevice, both for internal IO, which goes through the
 * controller's ports, and for EtherCAT (BeckHoff) IO, which works on integer array variables.
 * Start connects the controller, then activates the IO device with the requested type.
 * DefineEtherCat creates the word arrays that EtherCAT writes read first. Bits are checked either
 * in controller variables through Word or in the device's BuffDIN and BuffDOUT arrays, and flat
 * bit numbers map to a word and bit with eight bits per word. The last test covers the buffer and
 * variable collections, indexed by enum position and by label.
 */
using System;
using ACS.SPiiPlusNET;
using Xunit;
using static AuroraACS.Tests.Controller;

namespace AuroraACS.Tests
{
    public class ACSIOTests
    {
        private const ProgramBuffer NoBuffer = ProgramBuffer.ACSC_NONE;

        /// <summary>The controller and its IO device, activated in the host's order.</summary>
        private static (ACSDevice Acs, ACSIO IO) Start(eIOType type, bool simulation = false, ACSIOConfig config = null)
        {
            var acs = Connect(simulation);
            // A null config gets defaults, and Type then overrides whatever the caller's config
            // held.
            config ??= new ACSIOConfig();
            config.Type = type;
            var io = new ACSIO(acs) { DeviceId = "ACSIO", Config = config };
            // Activation must return 0. ACSIO returns -4000000 when its controller is not active.
            Assert.Equal(0, io.Activate());
            return (acs, io);
        }

        /// <summary>The EtherCAT words, one per board, as the field side keeps them.</summary>
        private static void DefineEtherCat(ACSDevice acs, string input = "ECAT_IN", string output = "ECAT_OUT")
        {
            // Without these two arrays the EtherCAT word cannot be read, and SetOutput and
            // WriteOutputIO return false.
            Assert.True(acs.WriteVariable(input, new int[6]));
            Assert.True(acs.WriteVariable(output, new int[6]));
        }

        /// <summary>
        /// Reads element port to port, which is one board's word.
        /// </summary>
        private static object Word(ACSDevice acs, string name, int port) => acs.ReadVariable(name, NoBuffer, port, port);

        // 1. Activate and deactivate

        [Fact]
        public void Activation_needs_the_controller_active()
        {
            var io = new ACSIO(new ACSDevice(false)) { Config = new ACSIOConfig() };

            Assert.Equal(-4000000, io.Activate());
            Assert.False(io.IsActivated);
        }

        [Fact]
        public void Activation_and_deactivation()
        {
            var (_, io) = Start(eIOType.Internal);

            Assert.True(io.IsActivated);
            Assert.Equal(Aurora.Api.Devices.DeviceType.IO, io.Type);
            // Right after activation, BuffDIN holds six zeros.
            Assert.Equal(new int[6], io.BuffDIN);

            Assert.Equal(0, io.Deactivate());
            Assert.False(io.IsActivated);
        }

        // 2. Output bit

        [Fact]
        public void SetOutput_on_internal_IO_writes_the_controller_port_bit()
        {
            var (acs, io) = Start(eIOType.Internal);

            Assert.True(io.SetOutput(2, 5, 1));

            Assert.Equal(1, acs.GetOutput(2, 5));
            // Port 6 is past the six boards and is refused.
            Assert.False(io.SetOutput(6, 0, 1));
        }

        [Fact]
        public void SetOutput_on_EtherCAT_toggles_the_bit_of_the_configured_word()
        {
            var config = new ACSIOConfig { InputIOName = "MY_IN", OutputIOName = "MY_OUT" };
            var (acs, io) = Start(eIOType.BeckHoff, config: config);
            DefineEtherCat(acs, "MY_IN", "MY_OUT");
            // Word 1 starts at 0b1. Setting bit 3 gives 0b1001, and setting it again leaves
            // 0b1001, so the call sets the bit rather than flipping it. Clearing bit 0 then gives
            // 0b1000.
            acs.WriteVariable("MY_OUT", 0b1, NoBuffer, 1, 1);

            Assert.True(io.SetOutput(1, 3, 1));
            Assert.Equal(0b1001, Word(acs, "MY_OUT", 1));
            Assert.True(io.SetOutput(1, 3, 1));
            Assert.Equal(0b1001, Word(acs, "MY_OUT", 1));
            Assert.True(io.SetOutput(1, 0, 0));
            Assert.Equal(0b1000, Word(acs, "MY_OUT", 1));

            // Port -1 and bit 8 are refused, and the word stays unchanged.
            Assert.False(io.SetOutput(-1, 0, 1));
            Assert.False(io.SetOutput(1, 8, 1));
            Assert.Equal(0b1000, Word(acs, "MY_OUT", 1));
        }

        [Fact]
        public void SetOutput_on_EtherCAT_fails_when_the_word_cannot_be_read()
        {
            // No word arrays are defined here.
            var (_, io) = Start(eIOType.BeckHoff);

            Assert.False(io.SetOutput(1, 3, 1));
        }

        [Fact]
        public void SetOutput_on_EtherCAT_in_simulation_changes_only_the_local_buffer()
        {
            var (acs, io) = Start(eIOType.BeckHoff, simulation: true);
            DefineEtherCat(acs);

            // In simulation only BuffDOUT[4] changes, to 0b100 (bit 2), and the controller's word
            // stays 0.
            Assert.True(io.SetOutput(4, 2, 1));

            Assert.Equal(0b100, io.BuffDOUT[4]);
            Assert.Equal(1, io.GetOutputValue(4, 2));
            Assert.Equal(0, Word(acs, "ECAT_OUT", 4));
        }

        // 3. Buffered reads

        [Fact]
        public void Buffered_reads_take_the_bit_of_the_polled_word()
        {
            var (_, io) = Start(eIOType.BeckHoff);
            // The buffers are written directly, and the buffered reads take their bits from them
            // without reading the controller.
            io.BuffDIN[2] = 0b100;
            io.BuffDOUT[3] = 0b1;

            Assert.Equal(1, io.GetInputValue(2, 2));
            Assert.Equal(0, io.GetInputValue(2, 1));
            Assert.Equal(1, io.GetOutputValue(3, 0));

            // Port 6, bit 8 and port -1 each answer -1.
            Assert.Equal(-1, io.GetInputValue(6, 0));
            Assert.Equal(-1, io.GetInputValue(0, 8));
            Assert.Equal(-1, io.GetOutputValue(-1, 0));
        }

        [Fact]
        public void Buffered_output_reads_check_the_output_board_count()
        {
            // Raising the input board count to 8 still leaves output port 7 refused.
            var (_, io) = Start(eIOType.BeckHoff, config: new ACSIOConfig { IO_INPUT_BOARD_NUM = 8 });

            Assert.Equal(-1, io.GetOutputValue(7, 0));
        }

        // 4. Flat bit numbers

        [Fact]
        public void Flat_bit_numbers_address_the_EtherCAT_words()
        {
            var (acs, io) = Start(eIOType.BeckHoff);
            DefineEtherCat(acs);
            // Flat bit 13 is word 1, bit 5 (1·8 + 5). Setting 1<<5 in ECAT_IN word 1 makes bit 13
            // read true and bit 12 false. Writing bit 13 sets the same bit, value 32, in ECAT_OUT
            // word 1.
            acs.WriteVariable("ECAT_IN", 1 << 5, NoBuffer, 1, 1);

            Assert.True(io.ReadInputIO(13));
            Assert.False(io.ReadInputIO(12));

            Assert.True(io.WriteOutputIO(13, true));
            Assert.True(io.ReadOutputIO(13));
            Assert.Equal(1 << 5, Word(acs, "ECAT_OUT", 1));
            Assert.True(io.WriteOutputIO(13, false));
            Assert.False(io.ReadOutputIO(13));
        }

        [Fact]
        public void WriteOutputIO_fails_when_the_EtherCAT_word_cannot_be_read()
        {
            var (_, io) = Start(eIOType.BeckHoff);

            Assert.False(io.WriteOutputIO(13, true));
        }

        // 5. Analog and extended IO

        [Fact]
        public void Analog_and_extended_IO_go_through_the_controller()
        {
            // AIN channel 2 and EXTIN port 0 (0b10) are written directly, so bit 1 of extended
            // port 0 reads 1 and the whole port reads 2.
            var (acs, io) = Start(eIOType.Internal);
            acs.WriteVariable("AIN", 1.25, NoBuffer, 2, 2);
            acs.WriteVariable("EXTIN", 0b10, NoBuffer, 0, 0);

            Assert.Equal(1.25, io.GetAnalogInputNT(2));
            Assert.True(io.SetAnalogOutputNT(0, 4.5));
            Assert.Equal(4.5, io.GetAnalogOutputNT(0));
            Assert.Equal(1, io.GetExtInput(0, 1));
            Assert.Equal(2, io.GetExtInputPort(0));
            Assert.True(io.SetExtOutput(1, 1, 1));
            Assert.Equal(1, io.GetExtOutput(1, 1));
            Assert.True(io.SetExtOutputPort(2, 7));
            Assert.Equal(7, io.GetExtOutputPort(2));
        }

        // 6. The settings lists

        private enum Buffers { Home, Scan, Unload }

        [Fact]
        public void Setting_lists_are_indexed_by_position_and_by_label()
        {
            // The buffer list maps enum position to label and label to BufferNo: Scan (position 1)
            // gives SCAN, and SCAN gives 9.
            var buffers = new BufferInfoCollection(new[]
            {
                new BufferInfo { BufferNo = 4, Label = "HOME" },
                new BufferInfo { BufferNo = 9, Label = "SCAN" },
            });
            var variables = new VariableValueCollection(new[]
            {
                new VariableValue { VariableValueName = "gHomeSpeed" },
                new VariableValue { VariableValueName = "gScanSpeed" },
            });

            Assert.Equal("SCAN", buffers[Buffers.Scan]);
            Assert.Equal(9, buffers["SCAN"]);
            Assert.Equal("gHomeSpeed", variables[Buffers.Home]);

            // Unload is position 2 of a two-entry list and throws ArgumentOutOfRangeException. An
            // unknown label throws NullReferenceException.
            Assert.Throws<ArgumentOutOfRangeException>(() => buffers[Buffers.Unload]);
            Assert.Throws<NullReferenceException>(() => buffers["NONE"]);
        }
    }
}
