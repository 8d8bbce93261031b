/*
 * Drives SeriaPort_Common and Rs232BySerialPort against a Python device process. That process
 * opens a pty, prints the pty's path first, and then prints each frame it reads as hex bytes.
 * xUnit makes a new instance for each test, so each test gets a fresh process and port object, and
 * Dispose tears both down. Open waits on SeriaCallback because the tests learn the outcome of
 * OpenPort only from that callback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using LightContrl.Rs232Comm;
using Xunit;

namespace LightContrl.Tests
{
    public sealed class SerialTests : IDisposable
    {
        private readonly Stand device = Stand.Device();
        private readonly SeriaPort_Common serial = new SeriaPort_Common();
        /// <summary>
        /// SeriaCallback texts are queued in order, so a test can wait for each one in turn.
        /// </summary>
        private readonly BlockingCollection<string> callbacks = new BlockingCollection<string>();

        public SerialTests()
        {
            serial.SeriaCallback += new SeriaPort_Common.SeriaStateInfo(callbacks.Add);
        }

        private string Callback()
        {
            // Waits up to 10 s for the next callback text.
            Assert.True(callbacks.TryTake(out string info, 10000), "SeriaCallback was not raised");
            return info;
        }

        private void Open()
        {
            serial.OpenPort(device.PtyPath);
            // On success the callback text is the port path wrapped in a fixed Chinese success
            // message.
            Assert.Equal("串口" + device.PtyPath + "打开成功!", Callback());
        }

        public void Dispose()
        {
            // The port is closed before the device process is killed.
            serial.ClosePort();
            device.Dispose();
        }

        [Fact]
        public void OpenPort_tells_SeriaCallback_and_ClosePort_closes()
        {
            Open();
            Assert.True(serial.ClosePort());
            // After ClosePort, commands give false instead of throwing.
            Assert.False(serial.ModbusComunication_Tunnel_Install(1, 1));
        }

        [Fact]
        public void OpenPort_on_a_path_that_does_not_exist_brings_the_port_name()
        {
            serial.OpenPort("/dev/no-such-port");
            // On failure the callback carries only the port name.
            Assert.Equal("/dev/no-such-port", Callback());
        }

        [Fact]
        public void OpenPort_with_no_SeriaCallback_subscriber_opens_the_port_or_fails_quietly()
        {
            // With no subscriber, a failed open does not throw.
            new SeriaPort_Common().OpenPort("/dev/no-such-port");
            SeriaPort_Common alone = new SeriaPort_Common();
            alone.OpenPort(device.PtyPath);
            try
            {
                // With no callback to wait on, the install is retried for up to 10 s until the
                // port is open.
                Assert.True(SpinWait.SpinUntil(() => alone.ModbusComunication_Tunnel_Install(1, 4660), 10000));
            }
            finally
            {
                alone.ClosePort();
            }
        }

        [Fact]
        public void Tunnel_Install_sends_BOX_as_two_bytes()
        {
            Open();
            Assert.True(serial.ModbusComunication_Tunnel_Install(1, 4660));
            // 4660 is 0x1234 and is sent high byte first as 12 34; the last byte is FE+01+12+34 =
            // 0x145 cut to 45.
            Assert.Equal("FE 01 12 34 45", device.Line());
        }

        [Fact]
        public void Tunnel_Polling_gives_the_answers_two_bytes_as_one_number()
        {
            Open();
            Assert.True(serial.ModbusComunication_Tunnel_Install(2, 4660));
            // The poll gives back 4660, the value installed just before.
            Assert.Equal(4660, serial.ModbusComunication_Tunnel_Polling(2, 0x01));
            // Skips the install frame.
            device.Line();
            // FF+02+01 = 0x102, so the last byte is 02.
            Assert.Equal("FF 02 01 02", device.Line());
        }

        [Fact]
        public void Tunnel_Polling_gives_minus_one_when_nothing_answers()
        {
            Open();
            // SIGSTOP freezes the device process, so no answer comes and Polling gives -1 once its
            // wait is over.
            device.Signal("STOP");
            Assert.Equal(-1, serial.ModbusComunication_Tunnel_Polling(2, 0x01));

            // An answer that comes after the wait is over is not taken for the next request's.
            serial.ShowMsg(new byte[] { 2, 0x12, 0x34 });
            // The device is still frozen, so any answer here could only come from the bytes fed in
            // above.
            Assert.Equal(-1, serial.ModbusComunication_Tunnel_Polling(2, 0x01));
        }

        [Fact]
        public void Location_Install_sends_brightness_and_frequency()
        {
            Open();
            Assert.True(serial.ModbusComunication_Location_Install(3, 200, 5));
            // 200 is C8 and 5 is 05; FE+03+C8+05 = 0x1CE gives CE.
            Assert.Equal("FE 03 C8 05 CE", device.Line());
        }

        [Fact]
        public void Location_Polling_sends_four_lists_as_bytes_and_gives_the_answer_as_binary_strings()
        {
            Open();
            string[] answer = serial.ModbusComunication_Location_Polling(4,
                new List<int> { 1, 0, 1, 1 }, new List<int> { 0 }, new List<int> { 1, 1, 1, 1, 1, 1, 1, 1 }, new List<int> { 0, 0, 0, 1 });
            // Each list becomes one byte, its first element the highest bit: 1,0,1,1 gives 0B,
            // eight ones give FF, and 0,0,0,1 gives 01.
            Assert.Equal("FC 04 0B 00 FF 01 0B", device.Line());
            // The answer comes back one byte per string, eight binary digits each, here 04 0B 00
            // FF 01.
            Assert.Equal(new[] { "00000100", "00001011", "00000000", "11111111", "00000001" }, answer);

            // A list holding 2, which is not a bit, makes the call give null.
            Assert.Null(serial.ModbusComunication_Location_Polling(4,
                new List<int> { 2 }, new List<int> { 0 }, new List<int> { 0 }, new List<int> { 0 }));
        }

        [Fact]
        public void Device_state_Polling_gives_the_terminals_state()
        {
            Open();
            Assert.True(serial.ModbusComunication_Tunnel_Install(5, 1));
            // The state comes back as binary strings, here 5 and 1.
            Assert.Equal(new[] { "00000101", "00000001" }, serial.ModbusComunication_device_state_Polling(5));
            device.Line();
            // FB+05 = 0x100, so the checksum byte wraps to 00.
            Assert.Equal("FB 05 00", device.Line());
        }

        [Fact]
        public void Rs232BySerialPort_alone_sends_hex_text_with_its_checksum_and_bytes_framed()
        {
            Rs232BySerialPort rs232 = new Rs232BySerialPort();
            BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();
            Assert.True(rs232.AddComIndex(received.Add, device.PtyPath));
            try
            {
                // Hex text in either case is sent as bytes, with the sum 0A+0B+0C = 0x21 added at
                // the end.
                rs232.SendCommand("0a 0B 0c");
                Assert.Equal("0A 0B 0C 21", device.Line());
                Assert.True(received.TryTake(out byte[] echo, 10000));
                // The bytes handed to the callback here are 0B 0C.
                Assert.Equal(new byte[] { 0x0B, 0x0C }, echo);

                // A second AddComIndex closes the port, a third opens it again.
                Assert.True(rs232.AddComIndex(received.Add, device.PtyPath));
                Assert.Throws<InvalidOperationException>(() => rs232.SendCommand("00"));
                Assert.True(rs232.AddComIndex(received.Add, device.PtyPath));

                // An answer longer than the bytes that come in 5 ms is handed on whole.
                byte[] eight = new byte[] { 0x10, 0x20, 0x30, 0x40, 0x50, 0x60, 0x70, 0x80 };
                // A byte array is sent between 02 and 03, with no sum byte added.
                rs232.SendCommand(eight);
                Assert.Equal("02 10 20 30 40 50 60 70 80 03", device.Line());
                Assert.True(received.TryTake(out echo, 10000));
                Assert.Equal(eight, echo);

                // The second command is read once the first answer is out, so ClosePort below
                // comes while the answers, 66 bytes each, are still being read.
                rs232.SendCommand(new byte[64]);
                // Each Line waits until the device has read that command.
                device.Line();
                rs232.SendCommand(new byte[64]);
                device.Line();
            }
            finally
            {
                // ClosePort gives true even while the answers are still being read.
                Assert.True(rs232.ClosePort());
            }
        }
    }
}
