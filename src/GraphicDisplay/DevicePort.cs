/*
 * Drives a serial link to a display device with a queued send-and-acknowledge protocol built on
 * CustomPort. Commands wait in TXItemList, and the head item is serialised into transmitBuffer and
 * sent. Each reply whose first byte is ACK or NAK either advances the queue or counts a retry,
 * while RXTimer ticks resend, poll or restart the link when no reply comes. The fields state,
 * WaitingForAck, ReSendCount and DeviceCommunicating are shared by ReceiveByte and RXTimeout,
 * which both run on the host form's thread: one through the Forms timer, the other through the
 * Invoke in CustomPort.AsyncReceiveByte. Open must come first, since it stores the configuration
 * that InitialiseProtocolStack reopens the port with.
 */
using System;
using System.Data ;
using System.Windows.Forms;
using SerialPorts;
using renriren.Common;

namespace GraphicDisplay
{

    
    public class DevicePort : SerialPorts.CustomPort
    {
        public event ProcessFunctionHandler OnPortProgress;
        /// <summary>
        /// Queues the item and arms a one-second timer only when it is the sole entry, the link is
        /// Idle and no reply is pending; the timer's RXTimeout Idle branch then sends it. Otherwise
        /// the ACK handling in ReceiveByte sends it in turn.
        /// </summary>
        public void TransmitCmd(IFrameTXItem item)
        {
            TXItemList.Add(item);

            if (state == State.Idle && TXItemList.Count == 1 && !WaitingForAck)
            {
                RXSetTimeout(1);
                DoPortProgress();
            }
        }

        /// <summary>
        /// True only when the link is Idle and the device has replied since the last restart of the
        /// protocol stack.
        /// </summary>
        public bool IsReadyToDownload
        {
            get { return state == State.Idle && DeviceCommunicating; }
        }

        public event StringFunctionHandler  OnLineStatus;

        protected string formatStatus(string msg)
        {
            return string.Format("COM{0} : {1}", ComIndex, msg);
        }

        /// <summary>
        /// Write-only; the external flag is combined with the queue state in DisplayBusy.
        /// </summary>
        public bool Busy
        {

            set
            {
                fExternalBusy = value;
                DisplayBusy();
            }

        }

        /// <summary>
        /// Shows the wait cursor on the host form while the external flag is set or any command is
        /// still queued.
        /// </summary>
        private void DisplayBusy()
        {
            if (fExternalBusy || TXItemList.Count > 0)
                HostForm.Cursor = Cursors.WaitCursor;
            else
                HostForm.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Reports the state through OnLineStatus, prefixed with the COM number; Idle is split on
        /// whether the device has answered since the last restart.
        /// </summary>
        protected void DoDeviceStatus()
        {
            string msg = "";
            switch (state)
            {
                case State.Closed:
                    msg = formatStatus("Port Closed");
                    break;

                case State.Idle:
                    if (DeviceCommunicating)
                        msg = formatStatus("Connection Established");
                    else
                        msg = formatStatus("No Connection");
                    break;

                case State.Sending:
                    msg = formatStatus("Transmitting");
                    break;

                default:
                    break;
            }

            if (OnLineStatus != null)
                OnLineStatus(msg);

        }

        /// <summary>
        /// Reports the head command's text and the queue length, or an empty string and 0 when
        /// nothing is queued.
        /// </summary>
        protected void DoPortProgress()
        {
            string cmd = "";
            if (TXItemList.Count > 0)
            {
                cmd = TXItemList.GetTopItem().ToString();
            }
            if (OnPortProgress != null)
                OnPortProgress(cmd, TXItemList.Count);

        }

        protected System.Windows.Forms.Timer RXTimer = new System.Windows.Forms.Timer();
        protected System.Windows.Forms.Timer SimulateTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Closed covers both a shut port and an opened port whose device has not yet replied to
        /// LockBaud.
        /// </summary>
        protected enum State { Closed, Idle, Sending }
        protected State state = State.Closed;


        protected bool DeviceCommunicating = false;
       
        protected FrmCommDiagnostic DiagForm = new FrmCommDiagnostic();

        /// <summary>
        /// The whole buffer length is offered to GetData, so every serialised frame must fit in it.
        /// </summary>
        byte[] transmitBuffer = new byte[65836];

        /// <summary>
        /// Set by every transmit and cleared only by EnterIdleState or a restart; an Idle timeout
        /// that finds it set treats the device as lost.
        /// </summary>
        bool WaitingForAck = false;
        SerialPorts.CustomPortConfig fPortConfig = null;
        IFrameTXItemCollection TXItemList = new IFrameTXItemCollection();
        /// <summary>
        /// Retry counter for the head item, shared by NAK handling and send timeouts.
        /// </summary>
        int ReSendCount = 0;
        bool fExternalBusy = false;
        protected bool SimulationGenerateError = false;

        /// <summary>
        /// The diagnostic form is shown as soon as the port is built, and its simulated-response
        /// requests come back through TriggerSimulation.
        /// </summary>
        public DevicePort(Form _MainForm)
            : base(_MainForm)
        {
            RXTimer.Tick += new EventHandler(RXTimeout);
            SimulateTimer.Tick += new EventHandler(SimulateTimeout);
            SimulateTimer.Interval = 25;


            DiagForm.OnSimResponse += new SimulateResponseHandler(TriggerSimulation);
            DiagForm.Show();

        }

        public bool ShowDiagnosticForm
        {
            get { return DiagForm.Visible ; }
            set { DiagForm.Visible = value; }
        }

        public bool EnableSimulationResponse
        {
            get { return DiagForm.cbAutoRespond.Checked; }
            set { DiagForm.cbAutoRespond.Checked = value; }
        }

        /// <summary>
        /// Only stores the configuration and restarts the protocol. The true result does not tell
        /// whether the port opened; that is reported through OnLineStatus.
        /// </summary>
        public override bool Open(SerialPorts.CustomPortConfig config)
        {
            fPortConfig = config;
            InitialiseProtocolStack();
            return true;
        }

        public override void Close()
        {
            base.Close();
            state = State.Closed;
            DoDeviceStatus();
        }

        /// <summary>
        /// Sends the head item without removing it, so a retry resends the same command; removal
        /// happens only on ACK. Returns false on an empty queue.
        /// </summary>
        protected bool SendMessage()
        {
            if (TXItemList.Count > 0)
            {
                SendTXFrameItem(TXItemList.GetTopItem());
                state = State.Sending;
                return true;
            }
            return false;

        }

        /// <summary>
        /// Sends a command outside the queue, so its ACK is not matched against TXItemList; here it
        /// is used for LockBaud and the periodic ConnectedCodeItem.
        /// </summary>
        public void SendIFrameCommand(IFrameCommand item)
        {
            IFrameTXItem txItem = new IFrameTXItem(item);
            SendTXFrameItem(txItem);
        }

        /// <summary>
        /// Serialisation or send failures are logged and shown, and WaitingForAck and the timer are
        /// then left as they were.
        /// </summary>
        protected void SendTXFrameItem(IFrameTXItem item)
        {
            try
            {
                int len = transmitBuffer.Length;
                item.GetData(transmitBuffer, ref len);
                SendBytes(transmitBuffer, len);
                WaitingForAck = true;
                RXSetTimeout(item.ResponseDelayInMSec);
            }

            catch (Exception e)
            {
                ApplicationLogger.ErrorShow(this, "", "", e);
            }
        }

        /// <summary>
        /// After the real send, the diagnostic form may request a simulated reply, which arrives 25
        /// ms later through SimulateTimeout.
        /// </summary>
        protected void SendBytes(byte[] buf, int len)
        {
            DiagForm .DisplayTXData (buf, len);
            Send(buf, len);
            DiagForm.DoSimResponse();
        }

        /// <summary>
        /// Arms a ten-second idle timer. When it fires with nothing pending, RXTimeout sends the
        /// next queued item or a ConnectedCodeItem.
        /// </summary>
        protected void EnterIdleState()
        {
            RXSetTimeout(10);
            state = State.Idle;
            WaitingForAck = false;
            ReSendCount = 0;
            DoDeviceStatus();
        }


        protected void TriggerSimulation(bool GenError)
        {
            SimulationGenerateError = GenError;
            SimulateTimer.Start();
        }
        /// <summary>
        /// Feeds one ACK, or NAK when an error was requested, into ReceiveByte just as a device
        /// reply would arrive.
        /// </summary>
        protected void SimulateTimeout(object myObject, EventArgs myEventArgs)
        {
            SimulateTimer.Stop();

            byte[] b=new byte[1];
            b[0] = (byte)(SimulationGenerateError ?  AsciiTable.NAK : AsciiTable.ACK);
            ReceiveByte(b);
        }

        /// <summary>
        /// Restarting the timer replaces any earlier deadline; the argument is multiplied by 1000,
        /// so 10 gives an interval of 10000 ms.
        /// </summary>
        protected void RXSetTimeout(int seconds)
        {
            RXTimer.Stop();
            RXTimer.Interval = 1000 * seconds;
            RXTimer.Start();
        }

        protected override void ReceiveByte(byte[] b)
        {

            Byte ack = (Byte)AsciiTable.ACK;
            Byte nak = (Byte)AsciiTable.NAK;

            DiagForm.DisplayRXData(b, b.Length);

            // Only the first byte is examined, and any other value is ignored with the timers left
            // running.
            if (b[0] != ack && b[0] != nak)
                return;

            // A reply while Closed is the first answer after a restart (to LockBaud), so the
            // device now counts as connected.
            if (state == State.Closed)
            {
                DeviceCommunicating = true;
                EnterIdleState();
                SendMessage();
            }

            else if (state == State.Idle)
            {
                // At Idle, any ACK or NAK, including the reply to a ConnectedCodeItem, clears the
                // pending flag and sends the head item if one is queued.
                if (b[0] == ack || b[0] == nak)
                {
                    EnterIdleState();
                    SendMessage();
                }
            }

            else if (state == State.Sending)
                if (b[0] == ack)
                {
                    // On ACK the head item is done. With nothing left, the link goes idle and
                    // sends a ConnectedCodeItem outside the queue.
                    TXItemList.RemoveTopItem();
                    ReSendCount = 0;

                    if (!SendMessage())
                    {
                        EnterIdleState();
                        SendIFrameCommand(new ConnectedCodeItem());
                    }
                }

            
            else
                {
                    // This is NAK while Sending. The counter is incremented before the test, so
                    // the first two NAKs resend the head item and the third restarts the stack,
                    // discarding the queue.
                    ReSendCount++;
                    if (ReSendCount > 2)
                        InitialiseProtocolStack();
                    else if (!SendMessage()) 
                        EnterIdleState();
                }

            DisplayBusy();
            DoPortProgress();


        }

        protected void RXTimeout(object myObject, EventArgs myEventArgs)
        {

            // While Closed, either LockBaud went unanswered or the port could not be opened, so
            // the whole stack restarts; this repeats every ten seconds while the port stays shut.
            if (state == State.Closed)
                InitialiseProtocolStack();

            else if (state == State.Idle)
            {
                // A pending reply at Idle means the last direct command went unanswered, so the
                // link is restarted.
                if (WaitingForAck)
                    InitialiseProtocolStack();

                else
                {
                    EnterIdleState();
                    ReSendCount = 0;
                    if (!SendMessage()) 
                        SendIFrameCommand(new ConnectedCodeItem());
                }
            }
            else if (state == State.Sending)
            {
                // The post-increment compares the old count: values 0, 1 and 2 resend, so the
                // fourth timeout on the same item restarts the stack.
                if (ReSendCount++ > 2)
                {
                    InitialiseProtocolStack();
                }
                else
                    SendMessage();
            }

            DoPortProgress();
            DisplayBusy();
        }

        /// <summary>
        /// Resets all protocol state and empties the queue before closing, and Close reports Port
        /// Closed. The port is reopened with the stored configuration, flushed and sent LockBaud;
        /// the reply to LockBaud, handled by ReceiveByte's Closed branch, marks the device
        /// connected. If the port stays shut, a ten-second timer brings RXTimeout back here.
        /// </summary>
        public void InitialiseProtocolStack()
        {
            WaitingForAck = false;
            state = State.Closed;
            ReSendCount = 0;
            DeviceCommunicating = false;
            TXItemList.Clear();

            Close();
            if (!IsOpen() && !(fPortConfig == null))
                base.Open(fPortConfig);

            if (IsOpen())
            {
                Flush();
                SendIFrameCommand(new LockBaud());
            }
            else
                RXSetTimeout(10);

            DoDeviceStatus();


        }
    
    }

}
