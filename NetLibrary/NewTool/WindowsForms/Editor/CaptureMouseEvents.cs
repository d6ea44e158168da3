using System;
using System.Windows.Forms;

namespace NewTool.WindowsForms.Editor
{
    internal class CaptureMouseEvents : IMessageFilter
    {
        private nint ownerWindow;
        private int[] messages;

        private const int WM_LBUTTONDOWN = 0x201;
        private const int WM_LBUTTONUP = 0x202;
        private const int WM_MOUSEMOVE = 0x200;

        public delegate void Callback(Message message);

        // Event that can be subscribed to which accepts the window message callback method
        public event Callback MessageReceived;

        public CaptureMouseEvents(nint handle, int[] messages)
        {
            this.ownerWindow = handle;
            this.messages = messages;
        }

        private bool IsMouseMessage(int message)
        {
            // Only the messages that the filter was built with pass this check.
            return Array.IndexOf(messages, message) >= 0;
        }

        /// <summary>
        /// Returning false on every path means the filter only observes; each message still reaches
        /// its target window after the handlers run.
        /// </summary>
        public bool PreFilterMessage(ref Message msg)
        {
            if (IsMouseMessage(msg.Msg))
            {
                // Only raise the MessageReceived event if that window message was received and there is at least one subscriber to the event.
                if (MessageReceived != null)
                {
                    // Subscribers run synchronously inside the message loop before the message is
                    // dispatched, so a slow handler delays the press or release.
                    MessageReceived(msg);
                }

                return false;  // Don't block a window message from getting where it's going
            }

            return false;
        }
    }
}
