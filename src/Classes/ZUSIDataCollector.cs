/*
 * Scans the Zusi data folder on a background task and fills the train, timetable-path and route
 * collections that are then saved. Collect clears the three collections and walks every .fpn file.
 * For each .trn file an .fpn file references, it calls ReadTRN, which builds a ZugDaten from the
 * train's attributes and timetable entries. ReadTRN follows the train's vehicle files through
 * VehicleXML to find its number of power steps. PostProcess then copies Buchfahrplan paths to
 * duplicate keys, reads missing Baureihe values, and drops incomplete trains and unused routes.
 * The Zuege and Strecken fields hold the collections for the current run, so Collect sets them
 * before the task starts.
 */
using System.IO;
using System.IO.Compression;
using System.Xml;
using ZUSIBU.Common;

namespace ZUSIBU.Classes
{
	internal class ZUSIDataCollector
	{
		/// <summary>
		/// Called by the DataForm when getting Data from Zusi
		/// </summary>
		/// <exception cref="IOException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		public CancellationTokenSource Collect(ZuegeCls Zuege, FPNDict FPNPaths, Strecken Strecken, Action afterRun)
		{
			// The token is returned to the caller but is only checked inside the task after each
			// Datei element of an .fpn file. A cancel there returns from the task, so PostProcess,
			// the three writes and afterRun are all skipped.
			CancellationTokenSource retval = new();
			this.Zuege = Zuege;
			this.Strecken = Strecken;

			Task.Run(() =>
			{
				// The collections are cleared on the task, so the caller's collections are emptied
				// only once it starts. IDs start at 1 for the first .fpn file.
				FPNPaths.Clear();
				Zuege.Clear();
				Strecken.Clear();

				int fpnID = 0;
				try
				{
					string[] fpnFiles = Directory.GetFiles(ZUSIBUGlobals.ZUSIBUSettings.ZusiDataFolder, "*.fpn", SearchOption.AllDirectories);
					foreach (var fpnFile in fpnFiles)
					{
						fpnID++;
						// Keeps whatever follows the data folder's character count. For a
						// 10-character folder the result starts at the 11th character, including
						// any leading separator.
						string fpnPath = fpnFile.Substring(ZUSIBUGlobals.ZUSIBUSettings.ZusiDataFolder.Length);
						FPNPaths.Add(fpnID, fpnPath);
						ZUSIBUGlobals.MainForm.ShowMsg(Path.GetFileNameWithoutExtension(fpnFile) + " = " + ZUSIBUConvert.PctOf(fpnID, fpnFiles.Length).ToString() + "%", ShowMsgDuration.UntilTheEnd);
						using XmlReader r = XmlReader.Create(fpnFile, ReaderSettings);
						while (r.Read())
						{
							// Only Datei elements naming a .trn file (extension compared
							// case-insensitively) produce trains; other referenced files are
							// ignored.
							if ((r.NodeType == XmlNodeType.Element) && (r.Name == "Datei"))
							{
								string relativePath = r.GetAttribute("Dateiname");
								if (!string.IsNullOrEmpty(relativePath) && (Path.GetExtension(relativePath).ToLower() == ".trn"))
								{
									ReadTRN(relativePath, fpnID);
								}

								if (retval.IsCancellationRequested)
								{
									return;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// An exception stops the scan of the remaining files, but the trains read so
					// far still go through PostProcess and are written, and afterRun still runs.
					ZUSIBUGlobals.MainForm.HandleException(ex);
				}

				// PostProcess has to run before the writes, since it removes incomplete trains and
				// routes no train uses.
				PostProcess(ReaderSettings);
				SettingsIO.WriteData(Zuege);
				SettingsIO.WriteData(FPNPaths);
				SettingsIO.WriteData(Strecken);
				afterRun();
			});

			return retval;
		}

		readonly XmlReaderSettings ReaderSettings = new()
		{
			IgnoreWhitespace = true,
			DtdProcessing = DtdProcessing.Ignore,
			IgnoreComments = true
		};

		/// <summary>
		/// Vehicle paths containing any of these fragments, compared case-insensitively, are not
		/// followed by ReadTRN, so these files never take part in the power-step search.
		/// </summary>
		readonly string[] PathsNoFollow =
		[
			"gueterwagen",
			"reisezugwagen",
			"wagenreihungen"
		];

		/// <summary>
		/// Keeps each vehicle file's bytes, keyed by the relative path exactly as given, with no
		/// eviction. A file shared by many trains is therefore read from disk once per collector.
		/// Each call returns a new MemoryStream, so nested readers each get their own position.
		/// </summary>
		class FzgFileCacher
		{
			readonly Dictionary<string, byte[]> _cache = [];

			public MemoryStream GetStream(string key)
			{
				if (!_cache.TryGetValue(key, out var val))
				{
					val = File.ReadAllBytes(Path.Combine(ZUSIBUGlobals.ZUSIBUSettings.ZusiDataFolder, key));
					_cache.Add(key, val);
				}
				return new MemoryStream(val);
			}
		}

		readonly FzgFileCacher ReadFzgFiles = new();
		ZuegeCls Zuege;
		Strecken Strecken;

		private const string FAHRZEUG_INFO = "FahrzeugInfo";

		/// <summary>
		/// Searches a vehicle file, and the files it links to, for the number of power steps and
		/// stores it in zDaten.MaxFahrStufe. The loop ends once that value is non-zero, so after a
		/// recursive call finds it the caller's loop stops too. A null name gives a null extension
		/// and reads nothing.
		/// </summary>
		void VehicleXML(string sFzPath, ZugDaten zDaten)
		{
			switch (Path.GetExtension(sFzPath)?.ToLower())
			{
				case ".fzg" or ".xml":
					bool dynBremse = false;
					bool inFZInfo = false;
					bool inData = false;
					using (XmlReader r = XmlReader.Create(ReadFzgFiles.GetStream(sFzPath), ReaderSettings))
					{
						while ((zDaten.MaxFahrStufe == 0) && r.Read())
						{
							// Start elements are ignored while inside a dynamic brake element, so
							// a Nachlaufsteuerung nested in a brake never counts as the drive's
							// steps.
							if (r.NodeType == XmlNodeType.Element && (!dynBremse))
							{
								switch (r.Name)
								{
									case "AntriebsmodellElektrischReihenschluss":
										// A series-wound electric drive model ends the search in
										// this file at once and leaves MaxFahrStufe unchanged.
										return;
									case "Nachlaufsteuerung":
										// A failed parse stores 0, so the search simply goes on.
										_ = int.TryParse(r.GetAttribute("AnzahlSchaltstufen"), out zDaten.MaxFahrStufe);
										break;
									case "DynbremseElektrDrehstrom":
									case "DynbremseHydrodynamisch":
									case "DynbremseElektrReihenschluss":
										dynBremse = true;
										break;
									case "ExterneDatei":
										inData = true;
										break;
									case FAHRZEUG_INFO:
										inFZInfo = true;
										break;
									case "Datei":
										// Datei links are followed only inside ExterneDatei or
										// FahrzeugInfo; continue moves on to the next node.
										if (!(inData | inFZInfo))
											continue;

										VehicleXML(r.GetAttribute("Dateiname"), zDaten);
										break;
								}
							}

							if (r.NodeType == XmlNodeType.EndElement)
							{
								switch (r.Name)
								{
									case "ExterneDatei":
										inData = false;
										break;
									case FAHRZEUG_INFO:
										inFZInfo = false;
										break;
									case "DynbremseElektrDrehstrom":
									case "DynbremseElektrReihenschluss":
									case "DynbremseHydrodynamisch":
										dynBremse = false;
										break;
								}
							}
						}
					}
					break;
				default:
					break;
			}
		}

		/// <exception cref="InvalidCastException"></exception>
		/// <exception cref="XmlException"></exception>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		/// <exception cref="ArgumentException"></exception>
		/// <exception cref="IOException"></exception>
		/// <exception cref="SecurityException"></exception>
		/// <exception cref="UnauthorizedAccessException"></exception>
		/// <exception cref="NotSupportedException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		void ReadTRN(string trnRelativePath, int fpnPathID)
		{
			using XmlReader r = XmlReader.Create(Path.Combine(ZUSIBUGlobals.ZUSIBUSettings.ZusiDataFolder, trnRelativePath), ReaderSettings);
			// zDaten stays null until a Zug element appears. The flags record whether the reader
			// is inside FahrzeugVarianten or FahrzeugInfo, since only Datei links there are
			// treated as vehicles.
			ZugDaten zDaten = null;
			bool variant = false;
			bool inFZInfo = false;
			bool hasVehicles = false;

			while (r.Read())
			{
				if (r.NodeType == XmlNodeType.Element)
				{
					switch (r.Name)
					{
						case "Zug":
							zDaten = new ZugDaten()
							{
								Gattung = r.GetAttribute("Gattung"),
								ZugNummer = r.GetAttribute("Nummer"),
								Zuglauf = r.GetAttribute("Zuglauf"),
								DisplayBaureihe = r.GetAttribute("BRAngabe"),
								FPNPathID = fpnPathID,
								DekoZug = (r.GetAttribute("Dekozug") == "1")
							};
							_ = int.TryParse(r.GetAttribute("Zugtyp"), out zDaten.ZugTypInt);
							break;
						case "FahrzeugVarianten":
							variant = true;
							break;
						case FAHRZEUG_INFO:
							inFZInfo = true;
							break;
						case "Datei":
							// Once a vehicle has supplied a step count, later vehicle links are
							// skipped.
							if (!(inFZInfo | variant) || zDaten.MaxFahrStufe != 0)
								break;

							if (PathsNoFollow.Any(pnf => r.GetAttribute("Dateiname")?.Contains(pnf, StringComparison.OrdinalIgnoreCase) == true))
								continue;

							VehicleXML(r.GetAttribute("Dateiname"), zDaten);
							// This is set even when VehicleXML finds no steps, so one followed
							// link is enough for the train to be kept.
							hasVehicles = true;
							break;
						case "BuchfahrplanRohDatei":
							zDaten.BFPPath = r.GetAttribute("Dateiname");
							break;
						case "FahrplanEintrag":
							var fE = new FahrplanEintrag();

							// Entries flagged DontShow are dropped. An entry whose value doesn't
							// parse is kept and checked like any other.
							if (int.TryParse(r.GetAttribute("FplEintrag"), out fE.FPLEintragInt))
							{
								if (fE.FPLEintrag == FahrplanEintrag.FPLEintragValue.DontShow)
									break;
							}

							fE.Name = r.GetAttribute("Betrst");
							// TryParse leaves DateTime.MinValue on failure, which IsValid treats
							// as missing. An entry is kept only with a station name and at least
							// one of arrival or departure.
							_ = DateTime.TryParse(r.GetAttribute("Abf"), out fE.Abfahrt);
							_ = DateTime.TryParse(r.GetAttribute("Ank"), out fE.Ankunft);

							if (string.IsNullOrEmpty(fE.Name))
								break;

							if (fE.Ankunft.IsValid() || fE.Abfahrt.IsValid())
								zDaten.FahrplanEintraege.Add(fE);

							break;
					}
				}
				if (r.NodeType == XmlNodeType.EndElement)
				{
					switch (r.Name)
					{
						case "FahrzeugVarianten":
							variant = false;
							break;
						case FAHRZEUG_INFO:
							inFZInfo = false;
							break;
					}
				}
			}

			// A train is stored only if a Zug element was read, at least one vehicle was followed
			// and DekoGattung is false.
			if ((zDaten != null) && hasVehicles && (!zDaten.DekoGattung))
			{
				// Each pass appends ADD to IDAdd until the key is free. PostProcess relies on this
				// suffix at the end of UniqueKey to find the entry that was duplicated.
				while (Zuege.ContainsKey(zDaten.UniqueKey))
					zDaten.IDAdd += ZUSIBUConstants.ADD;

				// The route ID is taken from the start and stop of the timetable entries that were
				// kept.
				zDaten.StreckeID = Strecken.StreckeID(zDaten.FahrplanEintraege.GetStartStop());

				Zuege.Add(zDaten.UniqueKey, zDaten);
			}
		}

		/// <exception cref="XmlException"></exception>
		/// <exception cref="SecurityException"></exception>
		/// <exception cref="ArgumentException"></exception>
		/// <exception cref="UnauthorizedAccessException"></exception>
		/// <exception cref="PathTooLongException"></exception>
		/// <exception cref="DirectoryNotFoundException"></exception>
		/// <exception cref="IOException"></exception>
		/// <exception cref="NotSupportedException"></exception>
		/// <exception cref="ObjectDisposedException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="ArgumentNullException"></exception>
		void PostProcess(XmlReaderSettings settings)
		{
			// A duplicate without its own Buchfahrplan takes the path of the key one ADD shorter.
			// For example, a key ending "_0_0" looks up the same key ending "_0".
			foreach (ZugDaten z in Zuege.Where(kvp => string.IsNullOrEmpty(kvp.Value.BFPPath) && kvp.Value.UniqueKey.EndsWith(ZUSIBUConstants.ADD)).Select(kvp => kvp.Value))
			{
				z.BFPPath = Zuege[z.UniqueKey[..^ZUSIBUConstants.ADD.Length]].BFPPath;
			}

			var withoutBaureihe = Zuege.Where(kvp => string.IsNullOrEmpty(kvp.Value.DisplayBaureihe) && (!string.IsNullOrEmpty(kvp.Value.BFPPath))).Select(kvp => kvp.Value);
			int count = withoutBaureihe.Count();
			int counter = 0;
			foreach (var item in withoutBaureihe)
			{
				// Shows progress about once per percent. With 250 trains the step is 250/100+1 =
				// 3, so messages appear at items 1, 4, 7 and so on, each showing the already
				// incremented counter.
				if (counter++ % ((count / 100) + 1) == 0)
					ZUSIBUGlobals.MainForm.ShowMsg("Finishing up..." + ZUSIBUConvert.PctOf(counter, count).ToString() + "%", ShowMsgDuration.VeryLong);

				try
				{
					ReadBFPTemplate(item);
				}
				catch (Exception ex)
				{
					// A train whose Buchfahrplan can't be read keeps no Baureihe and is removed below.
					ZUSIBUGlobals.MainForm.HandleException(ex);
				}
			}

			// ungültige Züge entfernen
			Zuege.Where(z => string.IsNullOrEmpty(z.Value.BFPPath) || string.IsNullOrEmpty(z.Value.DisplayBaureihe)).ToList().ForEach(z => Zuege.Remove(z.Key));

			// ungültige Strecken entfernen
			Strecken.Where(s => !Zuege.Any(z => z.Value.StreckeID == s.Key)).ToList().ForEach(s => Strecken.Remove(s.Key));
		}

		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="UnauthorizedAccessException"></exception>
		/// <exception cref="XmlException"></exception>
		/// <exception cref="IOException"></exception>
		void ReadBFPTemplate(ZugDaten zDaten)
		{
			using XmlReader r = XmlReader.Create(Path.Combine(ZUSIBUGlobals.ZUSIBUSettings.ZusiDataFolder, zDaten.BFPPath), ReaderSettings);
			// Stops at the first Buchfahrplan element with a non-empty BR attribute. If none has
			// one, DisplayBaureihe stays empty and PostProcess removes the train.
			while (r.Read())
			{
				if (r.NodeType == XmlNodeType.Element && r.Name == "Buchfahrplan")
				{
					string baureihe = r.GetAttribute("BR");
					if (!string.IsNullOrEmpty(baureihe))
					{
						zDaten.DisplayBaureihe = baureihe;
						break;
					}
				}
			}
		}
	}



	public static class Extensions
	{
		/// <summary>
		/// DateTime.MinValue stands for "no time", which is what DateTime.TryParse leaves on
		/// failure.
		/// </summary>
		public static bool IsValid(this DateTime date) => date != DateTime.MinValue;

		/// <summary>
		/// Switches the control's protected DoubleBuffered property.
		/// </summary>
		public static void DoubleBuffering(this Control control, bool enable) =>
			typeof(Control).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(control, enable, null);
	}
}
