/*
 * Keeps each dashboard in its own GUID-named folder under a vehicles root: a "tune.txt" dashboard
 * file plus optional ".lansavex" image blobs, one unnumbered and others numbered per page. A new
 * folder is made by laying out a default one-page dashboard for the screen, by copying an existing
 * folder's dashboard, or by unpacking a zip package and rescaling its widgets to the current
 * screen. Other folders are found by name or by scanning every folder's dashboard for a vehicle
 * id. Each create path builds or loads the dashboard before making its folder, so an exception
 * during loading or layout leaves no new folder behind. The short-named static members further
 * down only forward to these methods under the names different screens use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Diagnostics;

using ZipFile = System.IO.Compression.ZipFile;

/// <summary>
/// Every member apart from the constructor is static and works on the file system alone, so none of
/// them needs a session or provider.
/// </summary>
internal class BlockWriter : LogSessionController
{
	#region Properties
	/// <summary>
	/// Recomputed on every read, so it follows AppHost.DocumentsDirectory if that changes.
	/// </summary>
	public static string VehiclesRoot { get { return Path.Combine(AppHost.DocumentsDirectory, "vehicles"); } }
	#endregion

	#region Private properties
	/// <summary>
	/// Every vehicle folder's dashboard lives under this one name, and zip packages must carry an
	/// entry with the same name at their top level.
	/// </summary>
	private static string tuneFileName { get { return "tune.txt"; } }
	/// <summary>
	/// Base name of the image blobs; getHardwareLevelPath appends an optional number and the
	/// ".lansavex" extension.
	/// </summary>
	private static string tempTuneFileName { get { return "temp_empty.txt"; } }
	#endregion

	/// <summary>
	/// Only forwards to the base class; the file logic below needs no instance.
	/// </summary>
	public BlockWriter(IEcuSession session, EcuProvider provider) : base(session, provider) { }

	/// <summary>
	/// Returns the full path of the new folder, whereas the zip import returns only the folder
	/// name.
	/// </summary>
	public static string CreateVehicleDataFolder(int screenWidth, int screenHeight, int gridColumns, string vehicleDesc, EditMode orientation, string vid, IEnumerable<EvbeFen.Logging.LogParam> logParams)
	{
		if (screenWidth <= 0) throw new ArgumentOutOfRangeException("screenWidth");
		if (screenHeight <= 0) throw new ArgumentOutOfRangeException("screenHeight");
		if (gridColumns <= 0) throw new ArgumentOutOfRangeException("gridColumns");
		// A null description is stored as "Unknown" rather than rejected, unlike the size
		// arguments.
		if (vehicleDesc == null) vehicleDesc = "Unknown";

		string vehicleDir = null;
		// The dashboard is built before any folder exists, so a layout or parameter-lookup failure
		// creates nothing on disk.
		DashboardFile tData = BlockWriter.createTune(screenWidth, screenHeight, gridColumns, vehicleDesc, orientation, vid, logParams);

		vehicleDir = newVehicleDir();

		// Directory.CreateDirectory also creates VehiclesRoot when it is missing, such as after
		// deleteAll.
		Directory.CreateDirectory(vehicleDir);
		tData.SaveToFile(Path.Combine(vehicleDir, tuneFileName));
		Trace.TraceInformation(StringTable.GetString(39318) + vehicleDir);

		return vehicleDir;
	}

	public static string loadTuneFromFile(string origPath, string vid)
	{
		// getTuneData checks the source folder, so the copy fails when the source dashboard's
		// vehicle id is not a known provider name.
		DashboardFile existingTune = getTuneData(origPath);

		foreach (DashboardPage page in existingTune.Pages)
		{
			foreach (PositionedWidget widget in page.Widgets)
			{
				Widget2 graphWidget = widget as Widget2;
				if (graphWidget != null)
				{
					// Graph widgets lose their bound parameter in the copy; other widgets keep
					// theirs.
					graphWidget.ClearParameter();
				}
			}
		}

		existingTune.VehicleId = vid;

		string vehicleDir = newVehicleDir();
		Directory.CreateDirectory(vehicleDir);
		// Only the dashboard file is written; image blobs in the source folder are not copied.
		SaveVehicleData(vehicleDir, existingTune);
		return vehicleDir;
	}

	private static string newVehicleDir()
	{
		string vehicleName = newVehicleName();
		string vehicleDir = Path.Combine(VehiclesRoot, vehicleName);
		return vehicleDir;
	}

	private static string newVehicleName()
	{
		// A fresh GUID on each call keeps new folder names apart; its text form comes from a
		// string-table format specifier.
		return Guid.NewGuid().ToString(StringTable.GetString(39332));
	}

	private static DashboardFile createTune(int screenWidth, int screenHeight, int gridColumns, string vehicleDesc, EditMode orientation, string vid, IEnumerable<EvbeFen.Logging.LogParam> logParams)
	{
		// Matching is by name prefix through getParam, and a missing parameter leaves its gauge
		// with a null ParamRef.
		EvbeFen.Logging.LogParam boostParam = getParam(logParams, "Boost Pressure");
		EvbeFen.Logging.LogParam rpmParam = getParam(logParams, "Rpm");
		ParamReference boost = (boostParam != null) ? new ParamReference(boostParam) : null;
		ParamReference rpm = (rpmParam != null) ? new ParamReference(rpmParam) : null;
		DashboardPage page = null;

		if (orientation == EditMode.Portrait)
		{
			page = createPortraitPage(screenWidth, screenHeight, gridColumns, boost, rpm);
		}
		else
		{
			page = createLandscapePage(screenWidth, screenHeight, gridColumns, boost, rpm);
		}
		
			DashboardFile data = new DashboardFile()
			{
				Name = vehicleDesc,
				VehicleId = vid,
				ScreenWidth = screenWidth,
				ScreenHeight = screenHeight,
				ScreenOrientation = orientation,
				Logging = new LoggingSettings() { ShouldLogExtraParams = true },
				Pages = new DashboardPage[] { page }
			};
		
		return data;
	}

	/// <summary>
	/// Takes the smaller of two counts as the number of grid cells down the screen. Example for
	/// 480x800 with 20: halfscreenHeight 400 gives individualGridSize 40 and showableGridColumns
	/// (40-6)/2 = 17, rounded down to 16. That makes dimension 320 and leftPos 80. The boost gauge
	/// sits at Y 0 and the rpm gauge at Y 340, one cell lower. The 60-pixel buttons sit at Y 740, X
	/// 160 and 260.
	/// </summary>
	private static DashboardPage createPortraitPage(int screenWidth, int screenHeight, int gridClolumns, ParamReference boost, ParamReference rpm)
	{
		int halfscreenWidth = screenWidth / 2;
		int halfscreenHeight = screenHeight / 2;

		int individualGridSize = halfscreenHeight / gridClolumns * 2;
		int showableGridColumns = (individualGridSize - 3 - 3) / 2;
		// Keeps the gauge's cell count even, so dimension / 2 centres it on halfscreenWidth
		// without a half-cell offset.
		if (showableGridColumns % 2 != 0) showableGridColumns--;

		int dimension = showableGridColumns * gridClolumns;

		int leftPos = halfscreenWidth - dimension / 2;
		int bottomPos = halfscreenHeight - (individualGridSize / 2) * gridClolumns;
		int lowerGaugePos = bottomPos + dimension + gridClolumns;
		int bottomBarPos = halfscreenHeight + (individualGridSize / 2 - 3) * gridClolumns;

		int barWidth = 3 * gridClolumns;
		int minusBarsLeft = halfscreenWidth - 4 * gridClolumns;
		int plusBarsLeft = halfscreenWidth + gridClolumns;

		DashboardPage page = new DashboardPage()
		{
			Widgets =
			new PositionedWidget[]{
				new GaugeInstrument { X = leftPos, Y = bottomPos, Width = dimension, Height = dimension, ParamRef = boost},
				new GaugeInstrument { X = leftPos, Y = lowerGaugePos, Width = dimension, Height = dimension, ParamRef = rpm},
				new StartStopButtonWidget {X = minusBarsLeft, Y = bottomBarPos, Width = barWidth, Height = barWidth},
				new DashboardAddMarkButtonWidget {X = plusBarsLeft, Y = bottomBarPos, Width = barWidth, Height = barWidth}
			}
		};

		return page;
	}

	/// <summary>
	/// Places the two gauges side by side, one cell off the centre line. Example for 800x480 with
	/// 20: horizontalGridSize 40 and individualGridSize 24 give requiredShowableColumns 20. Since
	/// (20+1)*2 = 42 exceeds 40, showableGridRows is 40/2-1 = 19 and dimension 380. The gauges sit
	/// at X 0 and 420 with Y 0, and the buttons sit at X 320 and 420 with Y 420.
	/// </summary>
	private static DashboardPage createLandscapePage(int screenWidth, int screenHeight, int gridClolumns, ParamReference boost, ParamReference rpm)
	{
		int halfscreenWidth = screenWidth / 2;
		int halfscreenHeight = screenHeight / 2;

		int horizontalGridSize = halfscreenWidth / gridClolumns * 2;
		int individualGridSize = halfscreenHeight / gridClolumns * 2;
		int requiredShowableColumns = individualGridSize - 3 - 1;
		// Uses the height-based size only when two gauges plus a gap fit across the width;
		// otherwise it shrinks to what the width allows.
		int showableGridRows = ((requiredShowableColumns + 1) * 2 <= horizontalGridSize) ? (requiredShowableColumns) : (horizontalGridSize / 2 - 1);

		int dimension = showableGridRows * gridClolumns;

		// Centres the gauges in the rows left above the three-cell button band, using integer
		// halves.
		int bottomPos = halfscreenHeight - (individualGridSize / 2 - (individualGridSize - showableGridRows - 1 - 3) / 2) * gridClolumns;
		int leftPos = halfscreenWidth - dimension - gridClolumns;
		int rightPos = halfscreenWidth + gridClolumns;

		int barWidth = 3 * gridClolumns;
		int leftBarPos = halfscreenWidth - 4 * gridClolumns;
		int rightBarPos = halfscreenWidth + gridClolumns;
		int barBottomPos = halfscreenHeight + (individualGridSize / 2 - 3) * gridClolumns;

		DashboardPage page = new DashboardPage()
		{
			Widgets =
			new PositionedWidget[]{
				new GaugeInstrument { X = leftPos, Y = bottomPos, Width = dimension, Height = dimension, ParamRef = boost},
				new GaugeInstrument { X = rightPos, Y = bottomPos, Width = dimension, Height = dimension, ParamRef = rpm},
				new StartStopButtonWidget {X = leftBarPos, Y = barBottomPos, Width = barWidth, Height = barWidth},
				new DashboardAddMarkButtonWidget {X = rightBarPos, Y = barBottomPos, Width = barWidth, Height = barWidth}
			}
		};

		return page;
	}
	
	/// <summary>
	/// Returns full paths of every subdirectory, whether or not it holds a dashboard, and an empty
	/// array when the root is missing.
	/// </summary>
	public static string[] getAllVehicles()
	{
		if (Directory.Exists(VehiclesRoot))
		{
			return Directory.GetDirectories(VehiclesRoot);
		}
		else
		{
			return new string[0];
		}
	}

	public static int CountVehicleFolders()
	{
		if (!Directory.Exists(VehiclesRoot))
		{
			return 0;
		}
		else
		{
			return Directory.GetDirectories(VehiclesRoot).Length;
		}
	}

	/// <summary>
	/// A folder name that exists under the root wins outright. Otherwise every folder's dashboard
	/// is loaded in turn and the first one whose VehicleId equals vid is returned. Null means
	/// neither matched.
	/// </summary>
	public static string getVehicleDir(string vid, string folderName)
	{
		if (folderName != null)
		{
			string potentialFolder = Path.Combine(VehiclesRoot, folderName);
			if (Directory.Exists(potentialFolder))
			{
				return potentialFolder;
			}
		}

		if (Directory.Exists(VehiclesRoot))
		{
			string[] directories = Directory.GetDirectories(VehiclesRoot);
			foreach (string dir in directories)
			{
				string rpmPath = Path.Combine(dir, tuneFileName);
				DashboardFile tData = DashboardFile.LoadFromFile(rpmPath);

				if (tData.VehicleId == vid)
				{
					return dir;
				}
			}
		}

		return null;
	}

	public static string getFileNameWithoutLocation(string path)
	{
		return Path.GetFileName(path);
	}

	public static DashboardFile getTuneData(string dirPath)
	{
		if (dirPath == null) throw new ArgumentNullException(StringTable.GetString(39129));
		// The folder must already exist; a missing one is an argument error, not an empty result.
		if (!Directory.Exists(dirPath)) throw new ArgumentException(StringTable.GetString(40725), StringTable.GetString(39129));

		string tuneFile = Path.Combine(dirPath, tuneFileName);
		DashboardFile tData = DashboardFile.LoadFromFile(tuneFile);

		// Dashboards whose vehicle id is not among the provider names are refused even when the
		// file loads.
		if (!EcuProvider.GetNames().Contains(tData.VehicleId))
			throw new FileLoadException(StringTable.GetString(40801));

		return tData;
	}

	/// <summary>
	/// Overwrites the folder's dashboard file; the folder itself must already exist.
	/// </summary>
	public static void SaveVehicleData(string dirPath, DashboardFile tData)
	{
		if (dirPath == null) throw new ArgumentNullException(StringTable.GetString(40873));
		if (!Directory.Exists(dirPath)) throw new ArgumentException(StringTable.GetString(40908), StringTable.GetString(40873));
		if (tData == null) throw new ArgumentNullException(StringTable.GetString(40936));

		string tuneFile = Path.Combine(dirPath, tuneFileName);
		tData.SaveToFile(tuneFile);
	}

	/// <summary>
	/// Reads the unnumbered blob and returns null when no such file exists.
	/// </summary>
	public static byte[] getLANSAVEXTuneData(string dirPath)
	{
		if (dirPath == null) throw new ArgumentNullException(StringTable.GetString(40514));
		if (!Directory.Exists(dirPath)) throw new ArgumentException(StringTable.GetString(40558), StringTable.GetString(40514));
		string targetPath = getHardwareLevelPath(dirPath, -1);

		if (File.Exists(targetPath))
		{
			return File.ReadAllBytes(targetPath);
		}

		return null;
	}

	public static byte[] getLANSAVEXTuneData(string dirPath, int hardwareIndex)
	{
		if (dirPath == null) throw new ArgumentNullException(StringTable.GetString(40689));
		if (!Directory.Exists(dirPath)) throw new ArgumentException(StringTable.GetString(40242), StringTable.GetString(40689));
		// Only non-negative page numbers reach getHardwareLevelPath here, so this overload never
		// reads the unnumbered blob.
		if (hardwareIndex < 0) throw new ArgumentOutOfRangeException(StringTable.GetString(40265));

		string targetPath = getHardwareLevelPath(dirPath, hardwareIndex);

		if (File.Exists(targetPath))
		{
			return File.ReadAllBytes(targetPath);
		}

		return null;
	}

	/// <summary>
	/// File.WriteAllBytes replaces any earlier blob of the same name.
	/// </summary>
	public static void saveLANSAVEXTuneData(string dirPath, byte[] buffer)
	{
		if (dirPath == null) throw new ArgumentNullException(StringTable.GetString(40349));
		if (!Directory.Exists(dirPath)) throw new ArgumentException(StringTable.GetString(40329), StringTable.GetString(40349));
		if (buffer == null) throw new ArgumentNullException(StringTable.GetString(40409));

		string targetPath = getHardwareLevelPath(dirPath, -1);
		File.WriteAllBytes(targetPath, buffer);
	}

	public static void saveLANSAVEXTuneData(string dirPath, byte[] buffer, int hardwareIndex)
	{
		if (dirPath == null) throw new ArgumentNullException(StringTable.GetString(39985));
		if (!Directory.Exists(dirPath)) throw new ArgumentException(StringTable.GetString(40009), StringTable.GetString(39985));
		if (buffer == null) throw new ArgumentNullException(StringTable.GetString(40185));
		if (hardwareIndex < 0) throw new ArgumentOutOfRangeException(StringTable.GetString(40172));

		string targetPath = getHardwareLevelPath(dirPath, hardwareIndex);
		File.WriteAllBytes(targetPath, buffer);
	}

	public static void deleteLANSAVEXTuneData(string dirPath)
	{
		if (dirPath == null) throw new ArgumentNullException(StringTable.GetString(33536));
		if (!Directory.Exists(dirPath)) throw new ArgumentException(StringTable.GetString(33602), StringTable.GetString(33536));

		string targetPath = getHardwareLevelPath(dirPath, -1);
		if (File.Exists(targetPath))
		{
			File.Delete(targetPath);
		}
	}

	/// <summary>
	/// This overload has no range check, so an index of -1 removes the unnumbered blob, the same as
	/// the one-argument overload.
	/// </summary>
	public static void deleteLANSAVEXTuneData(string dirPath, int hardwareIndex)
	{
		if (dirPath == null) throw new ArgumentNullException(StringTable.GetString(33724));
		if (!Directory.Exists(dirPath)) throw new ArgumentException(StringTable.GetString(33704), StringTable.GetString(33724));

		string targetPath = getHardwareLevelPath(dirPath, hardwareIndex);
		if (File.Exists(targetPath))
		{
			File.Delete(targetPath);
		}
	}

	// The background image screen's names for the same blob: one image, or one per page.
	public static void SaveImage(string dirPath, byte[] buffer) => saveLANSAVEXTuneData(dirPath, buffer);
	public static void SavePageImage(string dirPath, byte[] buffer, int page) => saveLANSAVEXTuneData(dirPath, buffer, page);
	public static byte[] LoadImage(string dirPath) => getLANSAVEXTuneData(dirPath);
	public static byte[] LoadPageImage(string dirPath, int page) => getLANSAVEXTuneData(dirPath, page);
	public static void DeleteImage(string dirPath) => deleteLANSAVEXTuneData(dirPath);
	public static void DeletePageImage(string dirPath, int page) => deleteLANSAVEXTuneData(dirPath, page);

	// The dashboard file list's names: the vehicle folders, one folder's dashboard, deleting a folder.
	public static string[] GetFilePaths() => getAllVehicles();
	public static DashboardFile LoadFile(string dirPath) => getTuneData(dirPath);
	public static void DeleteFile(string path) => deleteVehicle(path);

	// The dashboard item screen's names: load, save or delete the dashboard of one folder.
	public static DashboardFile Load(string dirPath) => getTuneData(dirPath);
	/// <summary>
	/// Copies an existing folder's dashboard into a new folder for vid and returns the new full
	/// path.
	/// </summary>
	public static string Create(string origPath, string vid) => loadTuneFromFile(origPath, vid);
	public static void Save(string dirPath, DashboardFile tData) => SaveVehicleData(dirPath, tData);
	public static void Delete(string path) => deleteVehicle(path);

	// The dashboard screens' names: the dashboards (vehicle folders) and their count, creating one,
	// loading and saving one folder's dashboard, and its background image (BuildComment: the new dashboard
	// screen's name for creating one).
	public static string[] ListDashboards() => getAllVehicles();
	public static int GetCount() => CountVehicleFolders();
	/// <summary>
	/// Makes a new folder with a default dashboard and returns its full path; it is the same call
	/// as BuildComment.
	/// </summary>
	public static string GetDashboardFileName(int screenWidth, int screenHeight, int gridColumns, string vehicleDesc, EditMode orientation, string vid, IEnumerable<EvbeFen.Logging.LogParam> logParams) => CreateVehicleDataFolder(screenWidth, screenHeight, gridColumns, vehicleDesc, orientation, vid, logParams);
	public static string BuildComment(int screenWidth, int screenHeight, int gridColumns, string vehicleDesc, EditMode orientation, string vid, IEnumerable<EvbeFen.Logging.LogParam> logParams) => CreateVehicleDataFolder(screenWidth, screenHeight, gridColumns, vehicleDesc, orientation, vid, logParams);
	public static DashboardFile LoadDashboard(string dirPath) => getTuneData(dirPath);
	public static void SaveDashboard(string dirPath, DashboardFile tData) => SaveVehicleData(dirPath, tData);
	public static void Update(string dirPath, DashboardFile tData) => SaveVehicleData(dirPath, tData);
	/// <summary>
	/// Reads the unnumbered blob, the same one LoadImage returns.
	/// </summary>
	public static byte[] LoadBackgroundImage(string dirPath) => getLANSAVEXTuneData(dirPath);
	public static void DeletePage(string dirPath, int page) => deleteLANSAVEXTuneData(dirPath, page);
	/// <summary>
	/// Both this and GetActiveDashboardName return a folder path, or null, through getVehicleDir.
	/// </summary>
	public static string ResolveDashboardFileName(string vid, string folderName) => getVehicleDir(vid, folderName);
	public static string GetActiveDashboardName(string vid, string folderName) => getVehicleDir(vid, folderName);
	public static string GetStoredDashboardName(string path) => getFileNameWithoutLocation(path);

	/// <summary>
	/// Index -1 names the unnumbered blob and index n is stored as n+1, so index 0 gives
	/// "temp_empty.txt_1.lansavex" and never collides with the unnumbered "temp_empty.txt.lansavex". Any
	/// other negative index still gets a numbered name.
	/// </summary>
	private static string getHardwareLevelPath(string dirPath, int hardwareIndex = -1)
	{
		int offsetIndex = hardwareIndex + 1;
		string numberName = (hardwareIndex == -1) ? "" : string.Format("_{0}", offsetIndex);
		string lansavexName = tempTuneFileName + numberName + ".lansavex";

		return Path.Combine(dirPath, lansavexName);
	}

	public static void deleteVehicle(string path)
	{
		Trace.TraceInformation("Deleting vehicle at path: " + path);
		// The recursive delete removes the dashboard and every image blob with the folder.
		Directory.Delete(path, true);
	}

	public static void deleteAll()
	{
		if (Directory.Exists(VehiclesRoot))
		{
			// Removes every vehicle folder at once; the next create call rebuilds the root.
			Directory.Delete(VehiclesRoot, true);
		}
	}

	public static void createZipTuneFile(string vehicleDir, string filePath)
	{
		// ZipFile.CreateFromDirectory throws when the target file already exists, so an earlier
		// package is removed first.
		if (File.Exists(filePath))
		{
			File.Delete(filePath);
		}

		ZipFile.CreateFromDirectory(vehicleDir, filePath);
	}

	public static string ReadVehicleFromZipFile(string zipPath, int screenWidth, int screenHeight)
	{
		using (ZipArchive archive = ZipFile.OpenRead(zipPath))
		{
			return createTuneFromArchive(archive, screenWidth, screenHeight);
		}
	}

	public static string ReadVehicleFromZipStream(System.IO.Stream zipFileStream, int screenWidth, int screenHeight)
	{
		// With the default constructor the archive is read-only and closes the caller's stream
		// when it is disposed.
		using (ZipArchive archive = new ZipArchive(zipFileStream))
		{
			return createTuneFromArchive(archive, screenWidth, screenHeight);
		}
	}

	private static string createTuneFromArchive(ZipArchive zipArchive, int screenWidth, int screenHeight)
	{
		string vehicleDir;
		// Check tune for correctness
		ZipArchiveEntry tune = zipArchive.GetEntry(BlockWriter.tuneFileName);
		// A package without a top-level dashboard fails here, before any folder is created.
		if (tune == null)
		{
			throw new InvalidDataException("Tune file could not be found in the zip package.");
		}
		
		DashboardFile td;
		using (Stream stream = tune.Open())
		{
			td = DashboardFile.LoadFromStream(stream);
		}
		
		adjustScreenDimensions(td, screenWidth, screenHeight);
		
		vehicleDir = newVehicleDir();
		
		Directory.CreateDirectory(vehicleDir);
		// Extraction has to come before saving, because ExtractToDirectory refuses to overwrite
		// files. The rescaled dashboard then replaces the packaged copy extracted here.
		zipArchive.ExtractToDirectory(vehicleDir);
		td.SaveToFile(Path.Combine(vehicleDir, BlockWriter.tuneFileName));
		
		// Only the new folder's name is returned, not its full path.
		return Path.GetFileName(vehicleDir);
	}
	
	private static void adjustScreenDimensions(DashboardFile td, int screenWidth, int screenHeight)
	{
		int tempScreenHeight, tempScreenWidth;

		// The device size is first turned to match the dashboard's orientation. For example,
		// 1920x1080 is treated as 1080x1920 for a portrait dashboard.
		if (td.ScreenOrientation == EditMode.Portrait)
		{
			if (screenWidth > screenHeight)
			{
				tempScreenWidth = screenWidth;
				screenWidth = screenHeight;
				screenHeight = tempScreenWidth;
			}
		}
		else
		{
			if (screenHeight > screenWidth)
			{
				tempScreenHeight = screenHeight;
				screenHeight = screenWidth;
				screenWidth = tempScreenHeight;
			}
		}

		// A difference of up to one pixel on each axis counts as the same screen, and the widgets
		// are left untouched.
		if (Math.Abs(td.ScreenWidth - screenWidth) <= 1 && Math.Abs(td.ScreenHeight - screenHeight) <= 1)
		{
			return;
		}

		foreach (DashboardPage page in td.Pages)
		{
			foreach (PositionedWidget widget in page.Widgets)
			{
				// Scales by multiplying before dividing, with integer truncation. Example: X 80
				// from a 480-wide dashboard on a 1080-wide screen becomes 80*1080/480 = 180.
				int newX = widget.X * screenWidth / td.ScreenWidth;
				int newWidth = widget.Width * screenWidth / td.ScreenWidth;
				int newY = widget.Y * screenHeight / td.ScreenHeight;
				int newHeight = widget.Height * screenHeight / td.ScreenHeight;

				// The check runs per widget, so widgets scaled before a failing one are already
				// changed when the exception escapes.
				if (newWidth < 1 || newHeight < 1)
				{
					throw new Exception("Widget far too small, aborting");
				}

				widget.X = newX;
				widget.Y = newY;
				widget.Height = newHeight;
				widget.Width = newWidth;

			}
		}

		// Recording the new size lets a second call on the same dashboard hit the one-pixel early
		// return.
		td.ScreenWidth = screenWidth;
		td.ScreenHeight = screenHeight;
	}

	private static EvbeFen.Logging.LogParam getParam(IEnumerable<EvbeFen.Logging.LogParam> iEnumerable, string param)
	{
		// Returns the first parameter whose name begins with the given text, ignoring case. For
		// example, "Rpm" also matches a longer name beginning with "RPM", and null means no match.
		return iEnumerable.FirstOrDefault(p => p.Name.StartsWith(param, StringComparison.InvariantCultureIgnoreCase));
	}

}
