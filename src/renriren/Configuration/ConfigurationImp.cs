/*
 * Base for settings objects that read and write an AMS.Profile profile. Subclasses implement Load
 * and Save using the GetParameter overloads and SetValue. The GetParameter overloads log a warning
 * and return the given default when a value cannot be read or parsed, and SetValue stores text.
 * Both the finalizer and Dispose() route to Dispose(bool), which only marks the object disposed
 * and runs once.
 */
using System;
using AMS.Profile;

namespace renriren.Configuration
{
	public abstract class ConfigurationImp : IDisposable
	{
		public abstract void Load(AMS.Profile.Profile profile);
		public abstract void Save(AMS.Profile.Profile profile);

		private bool fdisposed = false;

		protected ConfigurationImp() {}
		
		~ConfigurationImp() 
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public virtual void Dispose(bool isDisposing)
		{
			if(fdisposed) return;
			if(isDisposing)
			{
				//Close BusDevice - called independently
			}
			fdisposed = true;
		}

		/// <summary>
		/// A null value falls back to defVal silently; only a thrown exception is logged.
		/// </summary>
		protected string GetParameter(AMS.Profile.Profile profile, string Section, string XMLParam, string defVal)
		{
			string parmVal;
			try
			{
				parmVal = (string)profile.GetValue(Section, XMLParam);
				if(parmVal == null) parmVal = defVal;
			}
			catch(Exception e)
			{
                renriren.Common.ApplicationLogger.Warning(this, Section + "." + XMLParam, "Error in reading parameter, default assigned", e);
                parmVal = defVal;
			}
			return parmVal;
		}

		/// <summary>
		/// Unlike the string overload, a missing value reaches bool.Parse as null and throws, so it
		/// is logged before defVal is returned; "True" and "false" both parse regardless of case.
		/// </summary>
		protected bool GetParameter(AMS.Profile.Profile profile, string Section, string XMLParam, bool defVal)
		{
			try
			{
				string parmVal = (string)profile.GetValue(Section, XMLParam);
				return (bool.Parse(parmVal)) ;
			}
			catch(Exception e)
			{
                renriren.Common.ApplicationLogger.Warning(this, Section + "." + XMLParam, "Error in reading parameter, default assigned", e);
            }
			return defVal;
		}

		/// <summary>
		/// "4" gives 4, while "4.5" or an empty string throws and yields defVal.
		/// </summary>
		protected int GetParameter(AMS.Profile.Profile profile, string Section, string XMLParam, int defVal)
		{
			try
			{
				string parmVal = (string)profile.GetValue(Section, XMLParam);
				return int.Parse(parmVal);
			}
			catch(Exception e)
			{
                renriren.Common.ApplicationLogger.Warning(this, Section + "." + XMLParam, "Error in reading parameter, default assigned", e);
            }
			return defVal;
		}
  
		/// <summary>
		/// Text such as "01:30:00" parses to 90 minutes; anything else logs and returns defVal.
		/// </summary>
		protected TimeSpan GetParameter(AMS.Profile.Profile profile, string Section, string XMLParam, TimeSpan defVal)
		{
			try
			{
				string parmVal = (string)profile.GetValue(Section, XMLParam);
				return TimeSpan.Parse(parmVal);
			}
			catch(Exception e)
			{
                renriren.Common.ApplicationLogger.Warning(this, Section + "." + XMLParam, "Error in reading parameter, default assigned", e);
			}
			return defVal;
		}

		protected DateTime GetParameter(AMS.Profile.Profile profile, string Section, string XMLParam, DateTime defVal)
		{
			try
			{
				string parmVal = (string)profile.GetValue(Section, XMLParam);
				return DateTime.Parse(parmVal);
			}
			catch(Exception e)
			{
                renriren.Common.ApplicationLogger.Warning(this, Section + "." + XMLParam, "Error in reading parameter, default assigned", e);
			}
			return defVal;
		}

		protected void SetValue(AMS.Profile.Profile profile, string Section, string XMLParam, string value)
		{
			profile.SetValue(Section, XMLParam, value);
		}
	}
}
