using EvbeFen.Logging;
using EvbeFen.XmlFiles;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

/// <summary>
/// Provides a number of static utility functions useful in managing dashboard files.
/// </summary>
internal class DashboardFileStore : GpsCsvLogger
{
    /// <summary>
    /// Gets the root directory used for storing all archived dashboard files.
    /// </summary>
    public static string DashboardRoot => Path.Combine(Dispatcher.FolderPath, "DashboardFiles");

    #region Private Constants

    /// <summary>
    /// The name of the file that holds a dashboard file within a dashboard archive.
    /// </summary>
    private static string DashboardFileName { get; } = "DashboardFile.xml";

    /// <summary>
    /// The partial name of the log file that holds a data log.
    /// </summary>
    private static string DashboardLogFileName { get; } = "Log";

    #endregion Private Constants

    public DashboardFileStore(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
    }

    #region Creation

    /// <summary>
    /// Creates a new dashboard archive directory containing the specified dashboard file.
    /// </summary>
    /// <param name="screenWidth">The screen width (before scaling) for which the dashboard has been designed.</param>
    /// <param name="screenHeight">The screen height (before scaling) for which the dashboard has been designed.</param>
    /// <param name="buttonSize">The size (in pixels) of a square button control taking the default screen height as 600 pixels.</param>
    /// <param name="arrangementName">The name of the dashboard arrangement to create.</param>
    /// <param name="orientation">The orientation of the dashboard.</param>
    /// <param name="vehicleId">The identifier for the vehicle.</param>
    /// <param name="logParams">Enumerable list of log parameters to use.</param>
    /// <returns>The path to the dashboard archive directory.</returns>
    public static string CreateDashboard(int screenWidth, int screenHeight, int buttonSize, string arrangementName,
                                         XmlDashboardOrientation orientation, string vehicleId, IEnumerable<LogParam> logParams)
    {
        if (screenWidth <= 0)
            throw new ArgumentOutOfRangeException(nameof(screenWidth));
        if (screenHeight <= 0)
            throw new ArgumentOutOfRangeException(nameof(screenHeight));
        if (buttonSize <= 0)
            throw new ArgumentOutOfRangeException(nameof(buttonSize));
        // Only null is replaced with the default name; an empty string is kept as it is.
        if (arrangementName is null)
            arrangementName = "New Dashboard Arrangement";
        // The file is built before the directory is created, so a failure while building it leaves
        // no empty archive directory.
        var file = MakeDashboardFile(screenWidth, screenHeight, buttonSize, arrangementName, orientation, vehicleId, logParams);
        var directory = MakeDashboardDirectory();
        Directory.CreateDirectory(directory);
        file.Save(Path.Combine(directory, DashboardFileName));
        return directory;
    }

    /// <summary>
    /// Creates a new dashboard archive directory holding a copy of the specified source dashboard file,
    /// with its parameter references cleared and assigned to the specified vehicle.
    /// </summary>
    /// <param name="sourceDirectory">The path to the source dashboard archive directory.</param>
    /// <param name="vehicleId">The identifier for the vehicle.</param>
    /// <returns>The path to the new dashboard archive directory.</returns>
    public static string CopyDashboardForVehicle(string sourceDirectory, string vehicleId)
    {
        // Only the dashboard file is copied into the new directory. Log files in the source
        // directory are not carried over.
        var file = LoadDashboardFile(sourceDirectory);
        foreach (var page in file.Pages)
        {
            foreach (var widget in page.Widgets)
            {
                // Only instrument widgets hold parameter references. Buttons are copied unchanged.
                if (widget is XmlDashboardInstrument instrument)
                    instrument.ClearParamRefs();
            }
        }
        file.VehicleId = vehicleId;

        var destDirectory = MakeDashboardDirectory();
        Directory.CreateDirectory(destDirectory);
        SaveDashboardFile(destDirectory, file);
        return destDirectory;
    }

    /// <summary>
    /// Generates a new dashboard archive directory with a unique path.
    /// </summary>
    /// <returns>The path to the dashboard archive directory.</returns>
    private static string MakeDashboardDirectory()
    {
        var guid = GenerateGuid();
        return Path.Combine(DashboardRoot, guid);
    }

    /// <summary>
    /// Generates a globally unique identifier.
    /// </summary>
    /// <returns>The GUID as a string.</returns>
    private static string GenerateGuid()
    {
        // The "N" format gives 32 hex digits with no hyphens, which is used directly as a
        // directory name.
        return Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Creates a dashboard file with a generic dashboard arrangement.
    /// </summary>
    /// <param name="screenWidth">The screen width (before scaling) for which the dashboard has been designed.</param>
    /// <param name="screenHeight">The screen height (before scaling) for which the dashboard has been designed.</param>
    /// <param name="buttonSize">The size (in pixels) of a square button control taking the default screen height as 600 pixels.</param>
    /// <param name="name">The name of the dashboard arrangement.</param>
    /// <param name="orientation">The orientation of the dashboard.</param>
    /// <param name="vehicleId">The identifier of the vehicle.</param>
    /// <param name="logParams">Enumerable list of log parameters to use.</param>
    /// <returns>The dashboard file object.</returns>
    private static XmlDashboardFile MakeDashboardFile(int screenWidth, int screenHeight, int buttonSize, string name,
                                                      XmlDashboardOrientation orientation, string vehicleId,
                                                      IEnumerable<LogParam> logParams)
    {
        // Matching is on the start of the name, ignoring case, and the first match in enumeration
        // order wins. A gauge whose parameter is not found gets a null reference rather than
        // failing.
        var rpmParam = GetFirstByStartsWith(logParams, "Rpm");
        var boostParam = GetFirstByStartsWith(logParams, "Boost");

        XmlLogParamRef rpmParamRef = rpmParam == null ? null : new XmlLogParamRef(rpmParam);
        XmlLogParamRef boostParamRef = boostParam == null ? null : new XmlLogParamRef(boostParam);

        XmlDashboardPage page;

        if (orientation == XmlDashboardOrientation.Portrait)
        {
            page = MakePortraitPage(screenWidth, screenHeight, buttonSize, rpmParamRef, boostParamRef);
        }
        else
        {
            page = MakeLandscapePage(screenWidth, screenHeight, buttonSize, rpmParamRef, boostParamRef);
        }

        return new XmlDashboardFile()
        {
            Name = name,
            ScreenWidth = screenWidth,
            ScreenHeight = screenHeight,
            ScreenOrientation = orientation,
            Pages = new XmlDashboardPage[] { page },
            VehicleId = vehicleId
        };
    }

    /// <summary>
    /// Creates a generic dashboard page in portrait orientation.
    /// </summary>
    /// <param name="screenWidth">The screen width (before scaling) for which the dashboard has been designed.</param>
    /// <param name="screenHeight">The screen height (before scaling) for which the dashboard has been designed.</param>
    /// <param name="buttonSize">The size (in pixels) of a square button control taking the default screen height as 600 pixels.</param>
    /// <param name="rpmParamRef">The log parameter reference object for the RPM gauge, or null if not found.</param>
    /// <param name="boostParamRef">The log parameter reference object for the Boost gauge, or null if not found.</param>
    /// <returns>The dashboard page object.</returns>
    private static XmlDashboardPage MakePortraitPage(int screenWidth, int screenHeight, int buttonSize,
                                                     XmlLogParamRef rpmParamRef, XmlLogParamRef boostParamRef)
    {
        int hcenter = screenWidth / 2;
        int vcenter = screenHeight / 2;
        // Diameter is the screen height measured in whole buttons and rounded down to an even
        // number. For 480x800 with buttonSize 20, vcenter is 400 and diameter is 40.
        int diameter = vcenter / buttonSize * 2;
        // Three button rows are reserved at the top and three at the bottom, and the rest is split
        // between two stacked gauges. numSlots is then forced even so each gauge is centred on
        // hcenter. For diameter 40 this gives (40-6)/2 = 17, which becomes 16, so size is 320.
        int numSlots = (diameter - 3 - 3) / 2;
        if (numSlots % 2 != 0)
            numSlots--;
        int size = numSlots * buttonSize;
        int x1 = hcenter - size / 2;
        // The layout starts diameter/2 buttons above the centre. For 800 high this gives y1 = 400
        // - 20*20 = 0, and y2 = 0 + 320 + 20 = 340, which leaves one button row between the
        // gauges.
        int y1 = vcenter - diameter / 2 * buttonSize;
        int y2 = y1 + size + buttonSize;
        int btnSize = 3 * buttonSize;
        // The two 3-button-wide buttons sit one button either side of centre. With hcenter 240
        // they span 160 to 220 and 260 to 320.
        int btnLeftX = hcenter - 4 * buttonSize;
        int btnRightX = hcenter + buttonSize;
        // Buttons sit in the last three rows. For the example, y = 400 + 17*20 = 740, so they end
        // exactly at 800.
        int y = vcenter + (diameter / 2 - 3) * buttonSize;

        XmlDashboardPage page = new XmlDashboardPage()
        {
            Widgets = new XmlDashboardWidget[]
            {
                new XmlDashboardGaugeInstrument() { X = x1, Y = y1, Width = size, Height = size, ParamRef = rpmParamRef },
                new XmlDashboardGaugeInstrument() { X = x1, Y = y2, Width = size, Height = size, ParamRef = boostParamRef },
                new XmlDashboardStartStopButtonWidget() { X = btnLeftX, Y = y, Width = btnSize, Height = btnSize },
                new XmlDashboardAddMarkButtonWidget() { X = btnRightX, Y = y, Width = btnSize, Height = btnSize }
            }
        };

        return page;
    }

    /// <summary>
    /// Creates a generic dashboard page in landscape orientation.
    /// </summary>
    /// <param name="screenWidth">The screen width (before scaling) for which the dashboard has been designed.</param>
    /// <param name="screenHeight">The screen height (before scaling) for which the dashboard has been designed.</param>
    /// <param name="buttonSize">The size (in pixels) of a square button control taking the default screen height as 600 pixels.</param>
    /// <param name="rpmParamRef">The log parameter reference object for the RPM gauge, or null if not found.</param>
    /// <param name="boostParamRef">The log parameter reference object for the Boost gauge, or null if not found.</param>
    /// <returns>The dashboard page object.</returns>
    private static XmlDashboardPage MakeLandscapePage(int screenWidth, int screenHeight, int buttonSize,
                                                      XmlLogParamRef rpmParamRef, XmlLogParamRef boostParamRef)
    {
        int hcenter = screenWidth / 2;
        int vcenter = screenHeight / 2;
        // These are slot counts across the full width and height, rounded down to even numbers.
        // For 800x480 with buttonSize 20, hslots is 40 and vslots is 24.
        int hslots = hcenter / buttonSize * 2;
        int vslots = vcenter / buttonSize * 2;
        // Three rows are kept for the buttons and one for the gap above them. The gauge size is
        // then capped so that two gauges plus a one-button gap between them and a one-button
        // margin fit the width. For the example, 24-4 = 20, and 21*2 = 42 > 40, so numSlots
        // becomes 19 and size is 380.
        int numSlots = vslots - 3 - 1;
        if ((numSlots + 1) * 2 > hslots)
            numSlots = hslots / 2 - 1;
        int size = numSlots * buttonSize;
        // The gauges sit one button either side of centre. For the example, x1 = 400-380-20 = 0
        // and x2 = 420.
        int x1 = hcenter - size - buttonSize;
        int x2 = hcenter + buttonSize;
        // The spare vertical rows are split above the gauges. For the example, (24-19-1-3)/2 = 0,
        // so y1 = 240-12*20 = 0.
        int y1 = vcenter - (vslots / 2 - (vslots - numSlots - 1 - 3) / 2) * buttonSize;
        int btnSize = 3 * buttonSize;
        int btnLeftX = hcenter - 4 * buttonSize;
        int btnRightX = hcenter + buttonSize;
        // Buttons occupy the last three rows. For the example, y = 240 + 9*20 = 420, so they end
        // at 480.
        int y = vcenter + (vslots / 2 - 3) * buttonSize;

        XmlDashboardPage page = new XmlDashboardPage()
        {
            Widgets = new XmlDashboardWidget[]
            {
                new XmlDashboardGaugeInstrument() { X = x1, Y = y1, Width = size, Height = size, ParamRef = rpmParamRef },
                new XmlDashboardGaugeInstrument() { X = x2, Y = y1, Width = size, Height = size, ParamRef = boostParamRef },
                new XmlDashboardStartStopButtonWidget() { X = btnLeftX, Y = y, Width = btnSize, Height = btnSize },
                new XmlDashboardAddMarkButtonWidget() { X = btnRightX, Y = y, Width = btnSize, Height = btnSize }
            }
        };

        return page;
    }

    #endregion Creation

    #region Query

    /// <summary>
    /// Gets the path to all dashboard archive directories.
    /// </summary>
    /// <returns>The enumerable paths.</returns>
    public static string[] GetDashboardDirectories()
    {
        // A missing root means no dashboards exist yet. It is not treated as an error.
        if (Directory.Exists(DashboardRoot))
            return Directory.GetDirectories(DashboardRoot);
        return new string[0];
    }

    /// <summary>
    /// Gets the count of dashboard archive directories.
    /// </summary>
    /// <returns>The integer count.</returns>
    public static int CountDashboards()
    {
        if (Directory.Exists(DashboardRoot))
            return Directory.GetDirectories(DashboardRoot).Length;
        return 0;
    }

    /// <summary>
    /// Gets the path to the first archive directory for the vehicle with the specified vehicle identifier.
    /// </summary>
    /// <param name="vehicleId">The identifier of the vehicle to search for.</param>
    /// <param name="startDirectory">The name of a dashboard archive directory to return if it exists, or null to search all entries.</param>
    /// <returns>The path to the dashboard archive directory, or null if not found.</returns>
    public static string FindDashboardByVehicle(string vehicleId, string startDirectory)
    {
        string path;

        // A matching start directory is returned without checking its vehicle identifier.
        if (!(startDirectory is null))
        {
            path = Path.Combine(DashboardRoot, startDirectory);
            if (Directory.Exists(path))
                return path;
        }

        if (Directory.Exists(DashboardRoot))
        {
            var directories = Directory.GetDirectories(DashboardRoot);
            for (int index = 0; index < directories.Length; index++)
            {
                path = directories[index];
                // Directories are searched in the order the file system returns them, and the
                // first one whose vehicle matches is used.
                if (XmlDashboardFile.Load(Path.Combine(path, DashboardFileName)).VehicleId == vehicleId)
                    return path;
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the name of the specified dashboard archive directory.
    /// </summary>
    /// <param name="path">The path to the dashboard archive directory.</param>
    /// <returns>The name.</returns>
    public static string GetDashboardName(string path)
    {
        return Path.GetFileName(path);
    }

    #endregion Query

    #region Dashboard File

    /// <summary>
    /// Reads the dashboard file contained in the specified dashboard archive directory.
    /// </summary>
    /// <param name="directory">The path to the dashboard archive directory.</param>
    /// <returns>The dashboard file object that was read.</returns>
    public static XmlDashboardFile LoadDashboardFile(string directory)
    {
        if (directory is null)
            throw new ArgumentNullException(nameof(directory));
        if (!Directory.Exists(directory))
            throw new ArgumentException($"The specified directory does not exist:\r\n\r\n{directory}", nameof(directory));
        return XmlDashboardFile.Load(Path.Combine(directory, DashboardFileName));
    }

    /// <summary>
    /// Writes a dashboard file to the specified dashboard archive directory.
    /// </summary>
    /// <param name="directory">The path to the dashboard archive directory.</param>
    /// <param name="file">The dashboard file object to write.</param>
    public static void SaveDashboardFile(string directory, XmlDashboardFile file)
    {
        if (directory is null)
            throw new ArgumentNullException(nameof(directory));
        if (!Directory.Exists(directory))
            throw new ArgumentException($"The specified directory does not exist:\r\n\r\n{directory}", nameof(directory));
        if (file is null)
            throw new ArgumentNullException(nameof(file));
        var path = Path.Combine(directory, DashboardFileName);
        file.Save(path);
    }

    #endregion Dashboard File

    #region Logging

    /// <summary>
    /// Reads the binary contents of the latest log file from the specified dashboard archive directory.
    /// </summary>
    /// <param name="directory">The path to the dashboard archive directory.</param>
    /// <returns>A byte array containing the log file contents, with a null value denoting an empty log file.</returns>
    public static byte[] ReadDashboardBytes(string directory)
    {
        if (directory is null)
            throw new ArgumentNullException(nameof(directory));
        if (!Directory.Exists(directory))
            throw new ArgumentException($"The specified directory does not exist:\r\n\r\n{directory}", nameof(directory));
        var path = ConstructLogFilePath(directory);
        // A missing log file is reported as null rather than as an exception.
        if (File.Exists(path))
            return File.ReadAllBytes(path);
        return null;
    }

    /// <summary>
    /// Reads the binary contents of the specified log file from the specified dashboard archive directory.
    /// </summary>
    /// <param name="directory">The path to the dashboard archive directory.</param>
    /// <param name="index">The zero-based index of the log file.</param>
    /// <returns>A byte array containing the log file contents, with a null value denoting an empty log file.</returns>
    public static byte[] ReadIndexedFileBytes(string directory, int index)
    {
        if (directory is null)
            throw new ArgumentNullException(nameof(directory));
        if (!Directory.Exists(directory))
            throw new ArgumentException($"The specified directory does not exist:\r\n\r\n{directory}", nameof(directory));
        if (index < 0)
            throw new ArgumentOutOfRangeException(nameof(index));
        var path = ConstructLogFilePath(directory, index);
        // A missing indexed log file is reported as null.
        if (File.Exists(path))
            return File.ReadAllBytes(path);
        return null;
    }

    /// <summary>
    /// Writes binary contents to the latest log file in the specified dashboard archive directory.
    /// </summary>
    /// <param name="directory">The path to the dashboard archive directory.</param>
    /// <param name="contents">The data log file contents to write.</param>
    public static void WriteDashboardBytes(string directory, byte[] contents)
    {
        if (directory is null)
            throw new ArgumentNullException(nameof(directory));
        if (!Directory.Exists(directory))
            throw new ArgumentException($"The specified directory does not exist:\r\n\r\n{directory}", nameof(directory));
        if (contents is null)
            throw new ArgumentNullException(nameof(contents));
        var path = ConstructLogFilePath(directory);
        // This overwrites any existing latest log file in full.
        File.WriteAllBytes(path, contents);
    }

    /// <summary>
    /// Writes binary contents to the specified log file in the specified dashboard archive directory.
    /// </summary>
    /// <param name="directory">The path to the dashboard archive directory.</param>
    /// <param name="contents">The data log file contents to write.</param>
    /// <param name="index">The zero-based index of the log file.</param>
    public static void WriteIndexedFileBytes(string directory, byte[] contents, int index)
    {
        if (directory is null)
            throw new ArgumentNullException(nameof(directory));
        if (!Directory.Exists(directory))
            throw new ArgumentException($"The specified directory does not exist:\r\n\r\n{directory}", nameof(directory));
        if (contents is null)
            throw new ArgumentNullException(nameof(contents));
        if (index < 0)
            throw new ArgumentOutOfRangeException(nameof(index));
        var path = ConstructLogFilePath(directory, index);
        File.WriteAllBytes(path, contents);
    }

    /// <summary>
    /// Deletes the latest log file from the specified dashboard archive directory.
    /// </summary>
    /// <param name="directory">The path to the dashboard archive directory.</param>
    public static void DeleteDashboardFile(string directory)
    {
        if (directory is null)
            throw new ArgumentNullException(nameof(directory));
        if (!Directory.Exists(directory))
            throw new ArgumentException($"The specified directory does not exist:\r\n\r\n{directory}", nameof(directory));
        var path = ConstructLogFilePath(directory);
        // Deleting a log that is not there does nothing.
        if (File.Exists(path))
            File.Delete(path);
    }

    /// <summary>
    /// Deletes the specified log file from the specified dashboard archive directory.
    /// </summary>
    /// <param name="directory">The path to the dashboard archive directory.</param>
    /// <param name="index">The zero-based index of the log file; or -1 to specify the latest log file.</param>
    public static void DeleteIndexedFile(string directory, int index)
    {
        if (directory is null)
            throw new ArgumentNullException(nameof(directory));
        if (!Directory.Exists(directory))
            throw new ArgumentException($"The specified directory does not exist:\r\n\r\n{directory}", nameof(directory));
        // The index is not range-checked here, so -1 deletes the latest log file, as
        // ConstructLogFilePath defines.
        var path = ConstructLogFilePath(directory, index);
        if (File.Exists(path))
            File.Delete(path);
    }

    /// <summary>
    /// Constructs the full absolute path to the log file with the specified index within the specified dashboard archive directory.
    /// </summary>
    /// <param name="directory">The path to the dashboard archive directory.</param>
    /// <param name="index">The zero-based index of the log file; or -1 to specify the latest log file.</param>
    /// <returns>The path to the log file.</returns>
    private static string ConstructLogFilePath(string directory, int index = -1)
    {
        // Index -1 maps to "Log.csv", the latest log. Other indexes are one-based with at least
        // two digits: 0 gives "Log01.csv", 9 gives "Log10.csv" and 99 gives "Log100.csv".
        var suffix = index != -1 ? string.Format("{0:00}", index + 1) : "";
        var name = DashboardLogFileName + suffix + ".csv";
        return Path.Combine(directory, name);
    }

    #endregion Logging

    #region Destruction

    /// <summary>
    /// Recursively deletes the specified dashboard archive directory.
    /// </summary>
    /// <param name="path">The path to the dashboard archive directory.</param>
    public static void DeleteDirectory(string path)
    {
        // This deletes the log files as well as the dashboard file.
        Directory.Delete(path, true);
    }

    /// <summary>
    /// Recursively deletes all dashboard archive directories.
    /// </summary>
    public static void DeleteAllDashboards()
    {
        if (Directory.Exists(DashboardRoot))
            Directory.Delete(DashboardRoot, true);
    }

    #endregion Destruction

    #region Archive

    /// <summary>
    /// Creates a compressed dashboard archive representing the specified dashboard directory.
    /// </summary>
    /// <param name="sourceDirectory">The path to the dashboard archive directory.</param>
    /// <param name="archiveFilePath">The path of the file to create.</param>
    public static void ZipDirectory(string sourceDirectory, string archiveFilePath)
    {
        // ZipFile.CreateFromDirectory throws if the target file already exists, so any previous
        // export is removed first.
        if (File.Exists(archiveFilePath))
            File.Delete(archiveFilePath);
        ZipFile.CreateFromDirectory(sourceDirectory, archiveFilePath);
    }

    /// <summary>
    /// Imports an existing dashboard archive file, extracting it into a new dashboard archive directory.
    /// </summary>
    /// <param name="archiveFilePath">The path to the dashboard archive file to import.</param>
    /// <param name="screenWidth">The screen width (before scaling) the new dashboard will be designed around.</param>
    /// <param name="screenHeight">The screen height (before scaling) the new dashboard will be designed around.</param>
    /// <returns>The name of the new dashboard archive directory.</returns>
    public static string ReadZippedDashboard(string archiveFilePath, int screenWidth, int screenHeight)
    {
        // Disposing the archive here releases the file once the import finishes or throws.
        using (var archive = ZipFile.OpenRead(archiveFilePath))
        {
            return ImportArchive(archive, screenWidth, screenHeight);
        }
    }

    /// <summary>
    /// Imports a dashboard archive stream, extracting it into a new dashboard archive directory.
    /// </summary>
    /// <param name="stream">The stream representing an existing dashboard archive file to import.</param>
    /// <param name="screenWidth">The screen width (before scaling) the new dashboard will be designed around.</param>
    /// <param name="screenHeight">The screen height (before scaling) the new dashboard will be designed around.</param>
    /// <returns>The name of the new dashboard archive directory.</returns>
    public static string ReadZippedDashboardStream(Stream stream, int screenWidth, int screenHeight)
    {
        // Disposing the archive also disposes the caller's stream.
        using (var archive = new ZipArchive(stream))
        {
            return ImportArchive(archive, screenWidth, screenHeight);
        }
    }

    /// <summary>
    /// Imports an opened dashboard archive, extracting it into a new dashboard archive directory.
    /// </summary>
    /// <param name="archive">The opened dashboard archive to import.</param>
    /// <param name="sw">The screen width (before scaling) the new dashboard will be designed around.</param>
    /// <param name="sh">The screen height (before scaling) the new dashboard will be designed around.</param>
    /// <returns>The name of the new dashboard archive directory.</returns>
    private static string ImportArchive(ZipArchive archive, int sw, int sh)
    {
        var dashboardFileEntry = archive.GetEntry(DashboardFileName);
        if (!(dashboardFileEntry is null))
        {
            XmlDashboardFile dashboardFile;
            using (var fileStream = dashboardFileEntry.Open())
            {
                dashboardFile = XmlDashboardFile.FromStream(fileStream);
            }
            // Scaling runs before the directory is created, so an archive that cannot be scaled
            // leaves nothing behind under DashboardRoot.
            ScaleRender(dashboardFile, sw, sh);
            var dirName = GenerateGuid();
            var directory = Path.Combine(DashboardRoot, dirName);
            Directory.CreateDirectory(directory);
            // The directory is new and empty, so extraction does not run into existing files. The
            // dashboard file it writes still has the old dimensions and is replaced by the scaled
            // copy on the next line, so the order of these two steps matters.
            archive.ExtractToDirectory(directory);
            dashboardFile.Save(Path.Combine(directory, DashboardFileName));
            // This returns only the directory name, not the full path. Callers must combine it
            // with DashboardRoot themselves.
            return dirName;
        }
        else
        {
            // An archive without a dashboard file at its root is rejected before any directory is
            // created.
            throw new InvalidDataException("The dashboard archive is not valid.");
        }
    }

    /// <summary>
    /// Scales the specified dashboard file to have specified dimensions.
    /// </summary>
    /// <param name="file">The dashboard file to scale.</param>
    /// <param name="toWidth">The target width.</param>
    /// <param name="toHeight">The target height.</param>
    private static void ScaleRender(XmlDashboardFile file, int toWidth, int toHeight)
    {
        // The target width and height are swapped so their order matches the stored orientation.
        // For a portrait dashboard imported on a 1280x720 screen the target becomes 720x1280, so
        // the page is never stretched across the wrong axis.
        var toOrientation = file.ScreenOrientation;
        if (toOrientation == XmlDashboardOrientation.Portrait)
        {
            if (toWidth > toHeight)
            {
                var t = toWidth;
                toWidth = toHeight;
                toHeight = t;
            }
        }
        else if (toHeight > toWidth)
        {
            var t = toHeight;
            toHeight = toWidth;
            toWidth = t;
        }
        // A difference of one pixel in either dimension counts as the same screen, so rounding in
        // the stored size does not cause a needless rescale and the small-size check below is
        // skipped.
        if (Math.Abs(file.ScreenWidth - toWidth) <= 1 && Math.Abs(file.ScreenHeight - toHeight) <= 1)
            return;
        var pages = file.Pages;
        for (int i = 0, iCount = pages.Length; i < iCount; i++)
        {
            var page = pages[i];
            var widgets = page.Widgets;
            for (int j = 0, jCount = widgets.Length; j < jCount; j++)
            {
                var widget = widgets[j];
                // Multiplying before dividing keeps integer precision. For example, X 200 on a
                // stored width of 480 scaled to 720 gives 200*720/480 = 300. Dividing first would
                // truncate 720/480 to 1 and leave 200.
                var x = widget.X * toWidth / file.ScreenWidth;
                var y = widget.Y * toHeight / file.ScreenHeight;
                var w = widget.Width * toWidth / file.ScreenWidth;
                var h = widget.Height * toHeight / file.ScreenHeight;
                // A widget that scales to nothing in either dimension aborts the import.
                // Widgets handled before it on this pass have already been rescaled in memory, but
                // the file is not saved because ImportArchive calls this before it writes
                // anything.
                if (w < 1 || h < 1)
                    throw new Exception("There are dimensions that are too small.");
                widget.X = x;
                widget.Y = y;
                widget.Width = w;
                widget.Height = h;
            }
        }
        // The stored screen size is updated only after every widget has been scaled, because each
        // widget calculation above divides by the old size.
        file.ScreenWidth = toWidth;
        file.ScreenHeight = toHeight;
    }

    #endregion Archive

    #region Private Methods

    /// <summary>
    /// Gets the first log parameter where the name starts with the specified case-insensitive string.
    /// </summary>
    /// <param name="logParams">Enumerable list of log parameters to use.</param>
    /// <param name="name">The case-insensitive string to search for.</param>
    /// <returns>The LogParam object, or null if not found.</returns>
    private static LogParam GetFirstByStartsWith(IEnumerable<LogParam> logParams, string name)
    {
        return logParams.FirstOrDefault(l => l.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase));
    }

    #endregion Private Methods
}
