/*
 * Holds the serial-port settings for a CustomPort: port number, baud rate, data bits, parity and
 * stop bits. They are kept in one profile section through the GetParameter and SetValue calls of
 * ConfigurationImp. Load reads each value and parses enums by name, and a value that fails to
 * parse keeps the current field and logs a warning. Save writes every value as its string form.
 * Static helpers convert between port numbers and names such as "COM3:", where 0 means "No Port".
 */
using System;
using System.IO.Ports;
using renriren.Configuration;
using renriren.Common;

namespace SerialPorts
{
    public class CustomPortConfig : ConfigurationImp
    {
        #region Variable Declarations
        /// <summary>
        /// Set once in the constructor with spaces turned into underscores; for example "Port A" is
        /// stored as "Port_A".
        /// </summary>
        readonly string fSectionName;
        protected readonly CustomPort fPort = null;
        /// <summary>
        /// These are the key names used under the section, and Load and Save must use the same
        /// ones.
        /// </summary>
        readonly string XMLParam_PortNr = "PortNo";
        readonly string XMLParam_Baud = "Baud";
        readonly string XMLParam_DataBits = "DataBits";
        readonly string XMLParam_Parity = "Parity";
        readonly string XMLParam_StopBits = "StopBits";
        /// <summary>
        /// These defaults stay in force until Load. They are also the fallbacks passed to
        /// GetParameter, so a missing entry keeps them.
        /// </summary>
        protected int fComPortNr = 1;
        protected LineSpeed fBaudRate = LineSpeed.Baud_9600;
        protected ByteSize fBits = ByteSize.Eight;
        protected Parity fParity = Parity.None;
        protected StopBits fStopBits = StopBits.One;
        #endregion

        #region Constructor
        public CustomPortConfig(string SectionName, CustomPort port)
        {
            fSectionName = SectionName.Replace(' ', '_');
            fPort = port;
        }
        #endregion
        #region Properties
        public CustomPort Port
        {
            get { return fPort; }
        }

        public int ComPortNr
        {
            get { return fComPortNr; }
            set { fComPortNr = value; }
        }

        public LineSpeed BaudRate
        {
            get { return fBaudRate; }
            set { fBaudRate = value; }
        }

        public ByteSize Bits
        {
            get { return fBits; }
            set { fBits = value; }
        }

        public Parity Parity
        {
            get { return fParity; }
            set { fParity = value; }
        }

        public StopBits StopBits
        {
            get { return fStopBits; }
            set { fStopBits = value; }
        }
        /// <summary>
        /// 0 gives "No Port" and 3 gives "COM3:". ConvertToPortNr depends on the three-letter
        /// prefix and the trailing colon.
        /// </summary>
        public static string MakePortName(int portNr)
        { 
            if (portNr == 0) return "No Port";
            return string.Format("COM{0}:", portNr); 
        }
        /// <summary>
        /// Undoes MakePortName: "COM12:" drops its first three characters to give "12:", then its
        /// last character to give "12", which parses to 12. A name that is too short or not numeric
        /// is logged as an error and returns 0, the same result as "No Port".
        /// </summary>
        public static int ConvertToPortNr(string portName)
        {
            string Str;
            int PortNr;
            try
            {    
                if (portName == "No Port")
                {
                    return 0;
                }
                Str = portName.Substring(3);
                Str = Str.Substring(0, Str.Length - 1);
                PortNr = int.Parse(Str);
                return PortNr;
            }
            catch
            {
                ApplicationLogger.Error("CustomPortConfig", portName, "Failed to convert port Name");
            }
            return 0;
        }
        public string ComPort { get { return CustomPortConfig.MakePortName(fComPortNr); } }
        #endregion

        public override void Load(AMS.Profile.Profile profile)
        {
            // This read has no try block of its own, so anything GetParameter throws here reaches
            // the caller and skips every value after it.
            fComPortNr = GetParameter(profile, fSectionName, XMLParam_PortNr, 1);
            string reply;
            try
            {
                // Passing the current enum name as the default means a missing entry returns that
                // same name, such as "Baud_9600". If Enum.Parse fails, the field keeps its earlier
                // value.
                reply = GetParameter(profile, fSectionName, XMLParam_Baud, fBaudRate.ToString());
                fBaudRate = (LineSpeed)System.Enum.Parse(typeof(LineSpeed), reply);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Warning(this, fSectionName + "." + XMLParam_Baud, "Error in reading parameter, default assigned", ex);
            }
            try
            {
                reply = GetParameter(profile, fSectionName, XMLParam_DataBits, fBits.ToString());
                fBits = (ByteSize)System.Enum.Parse(typeof(ByteSize), reply);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Warning(this, fSectionName + "." + XMLParam_DataBits, "Error in reading parameter, default assigned", ex);
            }
            try
            {
                reply = GetParameter(profile, fSectionName, XMLParam_Parity, fParity.ToString());
                fParity = (Parity)System.Enum.Parse(typeof(Parity), reply);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Warning(this, fSectionName + "." + XMLParam_Parity, "Error in reading parameter, default assigned", ex);
            }
            try
            {
                reply = GetParameter(profile, fSectionName, XMLParam_StopBits, fStopBits.ToString());
                fStopBits = (StopBits)System.Enum.Parse(typeof(StopBits), reply);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Warning(this, fSectionName + "." + XMLParam_StopBits, "Error in reading parameter, default assigned", ex);
            }
        }
        public override void Save(AMS.Profile.Profile profile)
        {
            // The enums are written through ToString, which gives their names, the same form Load
            // reads back with Enum.Parse.
            SetValue(profile, fSectionName, XMLParam_PortNr, fComPortNr.ToString());
            SetValue(profile, fSectionName, XMLParam_Baud, fBaudRate.ToString());
            SetValue(profile, fSectionName, XMLParam_DataBits, fBits.ToString());
            SetValue(profile, fSectionName, XMLParam_Parity, fParity.ToString());
            SetValue(profile, fSectionName, XMLParam_StopBits, fStopBits.ToString());
        }
    }
}
