/*
 * Runs fixed connect and disconnect command sequences on the inherited Errors channel, wrapped in
 * thread-pool tasks so callers can await them. The two sequences use the same steps in a different
 * order.
 */
using System;

namespace DrareTo.Shared
{
    internal class PipelineRunner : AsyncChannel
    {
        public PipelineRunner(IEcuSession session, EcuProvider provider)
            : base(session, provider)
        {
        }
        public override async System.Threading.Tasks.Task
        ConnectAsync()
        {
            // Task.Run moves the blocking sequence off the caller's thread; any exception it
            // throws surfaces when the returned task is awaited.
            await System.Threading.Tasks.Task.Run(new System.Action(
            RunConnectSequence));
        }

        public override async System.Threading.Tasks.Task
        DisconnectAsync()
        {
            await System.Threading.Tasks.Task.Run(new System.Action(
            RunDisconnectSequence));
        }

        private void RunConnectSequence()
        {
            Errors.WriteControlByte(192);
            // Connect waits for the acknowledgement before selecting and activating.
            EcuService.WaitForAcknowledge(Errors, 6, ShortTimeout);
            EcuService.SendSelection(Errors, 6);
            EcuService.SendActivation(Errors);
            Errors.WriteControlByte(129);
        }

        private void RunDisconnectSequence()
        {
            Errors.WriteControlByte(192);
            EcuService.SendSelection(Errors, 3);
            EcuService.SendActivation(Errors);
            Errors.WriteControlByte(129);
            // Disconnect waits last, with LongTimeout, after the closing control byte.
            EcuService.WaitForAcknowledge(Errors, 3, LongTimeout);
        }
    }
}
