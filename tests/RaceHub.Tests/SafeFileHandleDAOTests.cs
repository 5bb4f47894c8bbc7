using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Hardware.Hid;
using Microsoft.Win32.SafeHandles;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.Services.DAO;
using QuavaVex.Services.USBHandler;
using Win32;
using Xunit;

// The DAO's rules: queued actions run one at a time in order, a replacement action replaces the pending one of its
// command, a send is tried again until it is answered, a failure comes back as a CommunicationResult in byte 0.
public class SafeFileHandleDAOTests
{
    // A HID device with a gamepad collection (1) and a command collection (2) that echoes every command it does not
    // ignore.
    class EchoDevice : SimulatedHidDevice
    {
        public int ignore;
        public int received;

        public override string Name => "echo";
        protected override string HardwareId => "vid_0000&pid_0001&rev_0100";
        protected override int[] Collections => new[] { 1, 2 };
        protected override int CommandCollection => 2;
        protected override int ReportLength => 64;

        public override string Console(IList<string> words) => "";

        public void SendGamepadReport(byte reportId) => SendInputReport(1, new[] { reportId, (byte)0x55 });

        protected override void OnOutputReport(int collection, byte[] report)
        {
            received++;
            // ignore counts down once per command: with ignore = 1 the first command is dropped
            // and every later one is echoed.
            if (ignore-- <= 0)
                SendInputReport(2, report);
        }
    }

    static SafeFileHandle Open(string path, uint access) => Kernel32.CreateFile(path, access, 0, IntPtr.Zero, Kernel32.OPEN_EXISTING, 0, IntPtr.Zero);

    [Fact]
    public void QueuedActionsRunInOrderAndAFailingOneDoesNotStopTheOthers()
    {
        var dao = new SafeFileHandleDAOExtended("none", null, null, 1, null, 64);
        var ran = new List<int>();
        for (int i = 0; i < 10; i++)
        {
            // A copy per pass, so each action adds its own number rather than the loop variable's
            // last value.
            int n = i;
            dao.AddToQueue(() =>
            {
                ran.Add(n);
                // Action 3 throws, yet 4 to 10 still run and in order.
                if (n == 3) throw new InvalidOperationException("fails");
            });
        }
        dao.queue.Enqueue(() => ran.Add(10)); // straight on the queue, as the pedal's services do

        dao.WaitForQueueToEmptyAndTasksToFinish();

        Assert.Equal(Enumerable.Range(0, 11), ran);
    }

    [Fact]
    public void AReplacementActionReplacesThePendingOneOfItsCommandOnly()
    {
        var dao = new SafeFileHandleDAOExtended("none", null, null, 1, null, 64);
        var gate = new ManualResetEventSlim();
        var ran = new List<string>();
        // The gate holds the worker inside this action. Once the queue is empty the worker has
        // taken it, so the next three stay pending together.
        dao.AddToQueue(() => gate.Wait());
        Assert.True(SpinWait.SpinUntil(() => dao.queue.IsEmpty, 1000));

        dao.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetStatus, () => ran.Add("status 1"));
        dao.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetRpm, () => ran.Add("rpm"));
        dao.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetStatus, () => ran.Add("status 2"));
        gate.Set();
        dao.WaitForQueueToEmptyAndTasksToFinish();

        // The second GetStatus takes the first one's place ahead of SetRpm, and the first never
        // runs.
        Assert.Equal(new[] { "status 2", "rpm" }, ran);
    }

    [Fact]
    public void AnUnansweredSendIsTriedAgainAndFailsAsATimeoutOnceNoTryIsAnswered()
    {
        var device = HidStack.Plug(new EchoDevice { ignore = 1 });
        try
        {
            // The command collection (2) is taken as the last interface path and the gamepad one
            // as the first.
            string path = device.InterfacePaths.Last();
            var dao = new SafeFileHandleDAO(path, Open(path, Kernel32.GENERIC_WRITE), Open(path, Kernel32.GENERIC_READ), 64);
            var command = new byte[64];
            command[0] = 2;
            command[1] = 0x42;

            // The first try is dropped and the one retry is echoed, so the device has received two
            // commands.
            Assert.Equal(new byte[] { 2, 0x42 }, dao.SendDataWithReturn(command, 1).Take(2));
            Assert.Equal(2, device.received);

            device.ignore = 1;
            // With the default count the ignored send is not tried again, and it ends as
            // TimeoutReceive in byte 0.
            Assert.Equal(new byte[] { (byte)CommunicationResult.TimeoutReceive, 0 }, dao.SendDataWithReturn(command).Take(2));

            dao.Dispose();
            // Once disposed, a send fails as not attached whatever the retry count, and a send
            // without a read returns false.
            Assert.Equal((byte)CommunicationResult.ErrorNotAttached, dao.SendDataWithReturn(command, 3)[0]);
            Assert.False(dao.SendDataNoRead(command));
        }
        finally
        {
            HidStack.Unplug(device.Name);
        }
    }

    [Fact]
    public void AGamepadReadSkipsOtherReportsAndEndsAsNotAttachedWhenTheDeviceIsUnplugged()
    {
        var device = HidStack.Plug(new EchoDevice());
        string path = device.InterfacePaths.First();
        var gamepad = Open(path, Kernel32.GENERIC_READ);
        // The DAO holds no handles here; the read uses the gamepad handle it is given.
        var dao = new SafeFileHandleDAOExtended(path, null, null, 1, null, 64);

        // Report 3 comes first and must be skipped; only report 1 answers a GamepadCol1 read.
        device.SendGamepadReport(3);
        device.SendGamepadReport(1);
        Assert.Equal(new byte[] { 1, 1, 0x55 }, dao.ReadDataWithLoopAndRetries(SteeringWheelReportId.GamepadCol1, gamepad).Take(3));

        HidStack.Unplug(device.Name);
        // With the device gone the read ends as not attached instead of looping.
        Assert.Equal((byte)CommunicationResult.ErrorNotAttached, dao.ReadDataWithLoopAndRetries(SteeringWheelReportId.GamepadCol1, gamepad)[0]);
        gamepad.Dispose();
    }
}
