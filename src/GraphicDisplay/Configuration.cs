/*
 * Holds one shared set of display and device settings and moves them to and from the profile
 * section named by ApplConfigSection. Setting DisResolution also fixes MaxWidth and MaxHeight, and
 * setting MemorySizeInMegs also fixes MemorySizeInBytes, so both should change through their
 * properties. Load falls back to defaults on missing or bad values and finishes by loading
 * PortConfig, which must be assigned first. Save writes the same keys as text and then saves
 * PortConfig.
 */
using System;
using SerialPorts;

namespace GraphicDisplay
{
	/// <summary> Summary description for Configuration. </summary>
	public class Configuration: renriren.Configuration.ConfigurationImp
	{
		/// <summary>
		/// Key names shared by Load and Save; renaming one leaves values saved under the old name
		/// unread.
		/// </summary>
		private readonly string ApplConfigSection = "ApplConfig";
		private readonly string XML_AdvancedEditing = "AdvancedEditing";
		private readonly string XML_MemorySize = "MemorySize";
		private readonly string XML_DisplayMapAddrInHex = "DisplayMapAddrInHex";
		private readonly string XML_DisplayResolution = "DisplayResolution";

		/// <summary>
		/// Singleton class
		/// </summary>
		protected static Configuration fInstance = null;

		public static Configuration Instance
		{
			get
			{
				if(fInstance == null)
					fInstance = new Configuration();
				return fInstance;
			}
		}

		protected Configuration() {}

		/// <summary>
		/// frmConfiguration turns these values into combo box indices, so they must stay 0, 1, 2 in
		/// declaration order.
		/// </summary>
		public enum DisplayResolution
		{
			Res128x128 = 0,
			Res128x160 = 1,
			Res96x64  = 2
		}

		protected int fMaxWidth = 128;
		protected int fMaxHeight = 128;
		public int MaxWidth { get{return fMaxWidth; } }
		public int MaxHeight { get{return fMaxHeight; } }

		protected CustomPortConfig fPortConfig = null;
		public CustomPortConfig PortConfig { get{return fPortConfig;} set{fPortConfig = value;}}

		protected DisplayResolution fDisResolution = DisplayResolution.Res128x128;
		public DisplayResolution DisResolution 
		{ 
			get{return fDisResolution;} 
			set
			{
				fDisResolution = value;
				// A value outside the three members, such as an unknown number cast to the enum,
				// keeps the previous width and height.
				switch(fDisResolution)
				{
					case DisplayResolution.Res128x128:
						fMaxWidth = 128;
						fMaxHeight = 128;
						break;
					case DisplayResolution.Res128x160:
						fMaxWidth = 128;
						fMaxHeight = 160;
						break;
                    case DisplayResolution.Res96x64:
                        fMaxWidth = 96;
                        fMaxHeight = 64;
						break;
					default:
						break;
				}

			} 
		}

		protected int fMemorySizeInMegs = 1;
		protected int fMemorySizeInBytes = 1000000;
		/// <summary>
		/// Megabytes are decimal here: 4 gives 4,000,000 bytes.
		/// </summary>
		public int MemorySizeInMegs { get{return fMemorySizeInMegs;} set{ fMemorySizeInMegs = value; fMemorySizeInBytes= value*1000000;} }
		public int MemorySizeInBytes { get{return fMemorySizeInBytes;} }

		protected bool fAdvancedEditing = false;
		public bool AdvancedEditing { get{return fAdvancedEditing;} set{ fAdvancedEditing = value;} }

	    protected bool fDisplayMapAddrInHex = false;
		public bool DisplayMapAddrInHex { get{return fDisplayMapAddrInHex;} set{ fDisplayMapAddrInHex = value;} }


		public override void Load(AMS.Profile.Profile profile)
		{
			fAdvancedEditing = GetParameter(profile, ApplConfigSection, XML_AdvancedEditing, false);
			// Goes through the property so the byte count follows; the current size is the default
			// when the key is missing or not an integer.
			MemorySizeInMegs = GetParameter(profile, ApplConfigSection, XML_MemorySize, MemorySizeInMegs);
			fDisplayMapAddrInHex = GetParameter(profile, ApplConfigSection, XML_DisplayMapAddrInHex, false);

			fAdvancedEditing = GetParameter(profile, ApplConfigSection, XML_AdvancedEditing, false);

			string resolution = profile.GetValue(ApplConfigSection, XML_DisplayResolution, DisplayResolution.Res128x128.ToString());
			try
			{
				// Accepts a member name such as Res96x64, as written by Save; any text that fails
				// to parse falls back to 128x128.
				DisResolution = (DisplayResolution)Enum.Parse(typeof(DisplayResolution), resolution);
			}
			catch
			{
				DisResolution = DisplayResolution.Res128x128;
			}
			//Assuming Forms load performed in correct order
			fPortConfig.Load(profile);
		}

		public override void Save(AMS.Profile.Profile profile)
		{
			SetValue(profile, ApplConfigSection, XML_AdvancedEditing, fAdvancedEditing.ToString());
			SetValue(profile, ApplConfigSection, XML_MemorySize, fMemorySizeInMegs.ToString());
			SetValue(profile, ApplConfigSection, XML_DisplayMapAddrInHex, fDisplayMapAddrInHex.ToString());
			SetValue(profile, ApplConfigSection, XML_DisplayResolution, fDisResolution.ToString());

			fPortConfig.Save(profile);
		}
	}
}
