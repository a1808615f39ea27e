using Jalrerel.PluginSDK;
using Jalrerel.PluginSDK.DataModel;
using System.IO;
using System.Xml.Serialization;

namespace Jalrerel.ReportDomain
{
	public class BaselineLoader
	{
		public static Baseline LoadBaseline(Stream input)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(Baseline));
			return (Baseline)serializer.Deserialize(input);
		}

		public static void SaveBaseline(Stream output, Baseline baseline)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(Baseline));
			// Serializing under a lock on the baseline keeps another thread that locks the same
			// instance from changing it mid-write.
			lock (baseline)
			{
				serializer.Serialize(output, baseline);
			}
		}

		public static void SaveCurrentBaseline(IJalrerelApplication app, string fileName)
		{
			// ask for additional sys info
			app.Data.RequestExtendedSysInfo();

			FileStream stream = File.Create(fileName);
			string nameBackup = app.Data.CurrentBaseline.Name;
			string descriptionBackup = app.Data.CurrentBaseline.Description;
			string guidBackup = app.Data.CurrentBaseline.GUID;

			// The file gets a fresh GUID and the file name as name and description, and the live
			// baseline is restored afterwards, so the saved profile never shares a GUID with the
			// current machine. The restore and the closing of the stream hold when serialization
			// throws too.
			app.Data.CurrentBaseline.NewGuid();
			app.Data.CurrentBaseline.Name = Path.GetFileNameWithoutExtension(fileName);
			app.Data.CurrentBaseline.Description = Path.GetFileNameWithoutExtension(fileName);
			try
			{
				SaveBaseline(stream, app.Data.CurrentBaseline);
			}
			finally
			{
				stream.Close();
				app.Data.CurrentBaseline.Name       = nameBackup;
				app.Data.CurrentBaseline.Description= descriptionBackup;
				app.Data.CurrentBaseline.GUID       = guidBackup;
			}
			// Persists the restored baseline and regenerates the current report.
			app.Data.SaveCurrentBaseline();
		}
	}
}
