/*
 * Holds user settings (window size, filter switch, report folder) as one instance, loaded from a
 * small binary file under the user data folder when the class is first used. A setter marks the
 * object changed only when the new value differs. Save writes the file only then, in the same
 * field order that Load reads.
 */
using System.Drawing;
using System.IO;

namespace SelteTra
{
	[System.Serializable]
	class Options
	{
		bool changed = false;

		#region Form size and state
		SizeF formSize = SizeF.Empty;
		internal SizeF FormSize
		{
			get { return formSize; }
			set
			{
				if (formSize != value)
				{
					formSize = value;
					changed = true;
				}
			}
		}
		#endregion

		#region EnableFilter 
		bool enableFilter;
		internal bool EnableFilter 
		{ 
			get { return enableFilter; }
			set
			{
				if (enableFilter != value)
				{
					enableFilter = value;
					changed = true;
				}
			}
		}
		#endregion

		#region ReportDir 
		string reportDir;

		internal string ReportDir
		{
			get { return reportDir; }
			set
			{
				if (reportDir != value)
				{
					reportDir = value;
					changed = true;
				}
			}
		}
		#endregion

		#region Instance
		internal static Options Instance = Load();
		#endregion

		Options()
		{
		}

		private static Options Load()
		{
			Options options = null;
			string fileName = Utils.GetUserDataLocation(Consts.CompanyName, Consts.ProductName) + Consts.AppOptionsFileName;
			if (File.Exists(fileName))
			{
				using (Stream stream = File.Open(fileName, FileMode.Open))
				{
					if (stream != null)
					{
						try
						{
							BinaryReader reader = new BinaryReader(stream);
							Options loaded = new Options();
							float width = reader.ReadSingle();
							float height = reader.ReadSingle();
							// Fields are set directly, bypassing the setters, so a freshly loaded
							// instance is not marked changed.
							loaded.formSize = new SizeF(width, height);
							loaded.enableFilter = reader.ReadBoolean();
							// A boolean flag comes before the folder so that a null folder
							// survives the round trip; Save writes the same pair.
							loaded.reportDir = reader.ReadBoolean() ? reader.ReadString() : null;
							options = loaded;
						}
						catch (System.Exception)
						{
							// A short or corrupt file discards everything read so far, and the
							// settings fall back to defaults.
							options = null;
						}
					}
				}
			}

			if (options == null)
				options = new Options();

			return options;
		}

		internal void Save()
		{
			if (changed)
			{
				using (Stream stream = File.Open(Utils.GetUserDataLocation(Consts.CompanyName, Consts.ProductName) + Consts.AppOptionsFileName, FileMode.Create))
				{
					BinaryWriter writer = new BinaryWriter(stream);
					writer.Write(formSize.Width);
					writer.Write(formSize.Height);
					writer.Write(enableFilter);
					writer.Write(reportDir != null);
					if (reportDir != null)
						writer.Write(reportDir);
					writer.Flush();
				}

				// Cleared only after a successful write; if opening or writing throws, the flag
				// stays set.
				changed = false;
			}
		}
	}
}
