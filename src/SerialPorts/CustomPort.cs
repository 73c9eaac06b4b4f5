/*
 * Wraps a serial port object with configuration, logging and thread handoff for subclasses such as
 * the device protocol. Received bytes arrive from the port's RxChar event and are passed to the
 * host form's thread with Invoke, reaching the virtual ReceiveByte there, so overrides run on the
 * UI thread. Every Send overload logs the outgoing data before passing it on. Open and Close work
 * through the single port object created in the constructor, and FillWithAvailablePorts fills a
 * combo box with port names.
 */
using System;
using System.Windows.Forms;
using renriren.Common;

using System.IO.Ports;


namespace SerialPorts
{
	public class CustomPort: IDisposable
	{
        public enum Direction { Tx, Rx }

        protected int ComIndex;
        protected readonly Form HostForm;
        private SerialPort port;
        
        protected ByteFunc AsyncByteFunc;
        WithEvents Events = new WithEvents();

        private bool fdisposed=false;

        protected bool fLogPortCommunication = false;
        protected bool fEnableLogForm = false;

        protected LogFrm fLogFrm = new LogFrm();

		/// <summary>
		/// A default configuration built from an empty session is applied before any Open, so
		/// ComIndex and the port settings are defined from the start.
		/// </summary>
		public CustomPort(Form _HostForm)
		{
            HostForm = _HostForm;
            Events.Error = new StrnFunc(DoError );
            Events.RxChar = new ByteFunc(AsyncReceiveByte);

            port =new SerialPort (Events);

            SetConfiguration(new CustomPortConfig("", this));
            AsyncByteFunc = new ByteFunc(ReceiveByte);
		}

		~CustomPort()
		{
			Dispose(false);
		}

		public void Dispose()
		{
  			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Closes the port only once; later calls return at the guard, and close failures are
		/// ignored. The finalizer takes the same path with isDisposing false.
		/// </summary>
		public virtual void Dispose(bool isDisposing)
		{
		    if(fdisposed)return;
	  		if (isDisposing)
	  		{
		  	}
		  	try
		  	{
		  		port.Close();
		  	}
		  	catch
		  	{

		  	}
			fdisposed=true;
		}

        protected void SetConfiguration(CustomPortConfig config)
        {
            // ComIndex is kept for status text, which subclasses format as "COM3 : ...".
            ComIndex = config.ComPortNr;
            port.Cnfg.Initialize(config.ComPortNr);
            port.Cnfg.BaudRate  = config.BaudRate ;
            port.Cnfg.DataBits = config.Bits;
            port.Cnfg.Parity = config.Parity;
            port.Cnfg.StopBits = config.StopBits;
            port.Cnfg.ReceiveMode = true;
        }

        /// <summary>
        /// Control.Invoke blocks the receiving thread until ReceiveByte has run on the form's
        /// thread.
        /// </summary>
        protected void AsyncReceiveByte(byte[] b)
        {
            HostForm.Invoke(AsyncByteFunc, b);
        }

        /// <summary>
        /// Empty here; subclasses override it to handle incoming bytes.
        /// </summary>
        protected virtual void ReceiveByte(byte[] b)
        {


        }

        protected void DoError(string  Error)
        {
            ApplicationLogger.Error(this, port.Cnfg.PortName , Error);
        }

        /// <summary>
        /// Nothing is built unless logging is on. With AllHex, each byte is written as unpadded hex
        /// plus a space; otherwise bytes 32 to 126 appear as characters and the rest as
        /// &lt;hex&gt;, so 0x41, 0x0D gives "A&lt;D&gt;". The text also goes to the comms display
        /// when the log form is enabled.
        /// </summary>
        protected void LogCommunication(Direction dir, byte[] buf, int length, bool AllHex)
        {
            if(!fLogPortCommunication )
                return;
            
            string str ="";
            for (int i = 0; i < length; i++)
                if (AllHex) 
                    str += string.Format("{0} ", buf[i].ToString("X"));
                else if (buf[i]>=32 && buf[i]< 127)
                    str += (char)buf[i];
                else
                    str+= string.Format("<{0}>", buf[i].ToString("X"));
            
            ApplicationLogger.Log(this,
                    string.Format("{0}({1})", ToString(), dir.ToString()), str); 

            if (fEnableLogForm )
                ApplicationLogger.DisplayComms ("", "", str);
           

        }

        /// <summary>
        /// String form of the same logging; the message is logged unchanged.
        /// </summary>
        protected void LogCommunication(Direction dir, string message)
        {
            if (!fLogPortCommunication )
                return;


            ApplicationLogger.Log(this,
                    string.Format("{0}({1})", ToString(), dir.ToString()),  message); 

            if (fEnableLogForm)
                ApplicationLogger.DisplayComms("", "", message);
            
        }

        public bool EnableLogForm { get { return fEnableLogForm; } set { fEnableLogForm = value; } }
        public bool LogPortCommunication
        {
            get { return fLogPortCommunication; }
            set { fLogPortCommunication = value; }
        }

        #region Port specific function

        public uint Send(byte[] buf)
        {
            LogCommunication(Direction.Tx, buf, buf.Length, true);
            return port.Send(buf);
        }

        public uint Send(byte[] buf, int len)
        {
            LogCommunication(Direction.Tx, buf, len, true);
            return port.Send(buf, len);
        }

        public uint Send(byte buf)
        {
            byte[] tmp = new byte[1] { buf };
            LogCommunication(Direction.Tx, tmp, 1, true);
            return port.Send(buf);
        }

        public uint Send(string str)
        {
            LogCommunication(Direction.Tx, str);
            return port.Send(str);
        }

        public virtual bool IsOpen() { return port.IsOpen ; }

        public override string ToString()
        {
            return port.Cnfg.PortName;
        }

        /// <summary>
        /// The configuration is applied even for port 0, but port 0 is never opened and returns
        /// false; FillWithAvailablePorts lists it as the first entry.
        /// </summary>
        public virtual bool Open(CustomPortConfig config)
        {
            SetConfiguration(config);
            if (config.ComPortNr == 0)
                return false;
                
            return port.Open(port.Cnfg);
        }


        public virtual void Close()
        {
            port.Close();
        }


        public virtual CustomPortConfig GetConfiguration(string Session)
        {
            return new CustomPortConfig(Session, this);
        }

        public void Flush()
        {
            port.Flush();
        }

        /// <summary>
        /// Probes ports 1 to 10 after the port-0 entry and selects the one matching portNr.
        /// </summary>
        public void FillWithAvailablePorts(ComboBox PortList, int portNr)
        {
            PortList.Items.Clear();
            PortList.Items.Add(CustomPortConfig.MakePortName(0));


            // Whether this object's port is already open decides which branch selects the
            // configured port.
            bool FoundPort = IsOpen();
            int maxPorts = 10;
            string portName;
            int portIndex = 0;

            for (int i = 1; i <= maxPorts; i++)
            {
                portName = CustomPortConfig.MakePortName(i);
                if (port.Available(portName))
                {
                    // The configured port is preselected when available. While already open it is
                    // listed even when the probe reports it unavailable, since an open port may
                    // not show as available.
                    if (!FoundPort & (portNr == i))
                        portIndex = PortList.Items.Count;

                    PortList.Items.Add(portName );
                }
                else if (FoundPort & (portNr == i))
                {
                    portIndex = PortList.Items.Count;
                    PortList.Items.Add(portName );
                }
            }
            // portIndex stays 0, the port-0 entry, when the configured port is not listed.
            PortList.SelectedIndex = portIndex;

        }


        #endregion

	}
}
