/*
 * Reads tab-separated SpeedFan log files whose names contain SFLog from a folder into one growing
 * list of parsed rows. Init makes the first pass over the matching files and takes the column
 * names from the first header it reads. CheckNew is for later polling: it adds files not seen
 * before and re-reads known files whose write time has changed. Both go through LoadData, which
 * uses each file's stored line count to append only the rows beyond what was already read. After a
 * pass that added rows, NewDataLoadedEvent gets the index of the first new item, and rows that
 * fail to parse are reported through MessageEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;

using EvnoDor;

namespace EvnoDor
{
    public class SpeedFanLogReader
    {
        /// <summary>
        /// The file name is cut out by removing this path, so the path must end with a separator
        /// for the name to start with the SFLog prefix that the date parsing expects.
        /// </summary>
        public string LogFolderPath;
        public List<SpeedFanLogItem> LogItems;
        public List<SpeedFanLogFile> LogFiles;
        /// <summary>
        /// Holds the header columns including the first one, so YItems[i] of an item lines up with
        /// LogFieldNames[i + 1].
        /// </summary>
        public List<string> LogFieldNames;

        public delegate void NewDataEventHandler(int ListId);
        public delegate void MessageEventHandler(string message);

        public event NewDataEventHandler NewDataLoadedEvent;
        public event MessageEventHandler MessageEvent;
        


        public SpeedFanLogReader()
        {
            LogItems = new List<SpeedFanLogItem>();
            LogFiles = new List<SpeedFanLogFile>();
            LogFieldNames = new List<string>();
        }
        
        public void Init()
        {
            string[] files = Directory.GetFiles(LogFolderPath, "*.csv");
            // The names embed yyyyMMdd, so sorting by name loads the files, and appends their
            // items, in date order.
            Array.Sort(files, StringComparer.CurrentCulture);
            // Saved so that the event can report where the newly added items begin.
            int prelistId = LogItems.Count;
            if ((files != null) && (files.Length > 0))
            {
                for (int i = 0; i < files.Length; i++)
                {
                    string filename = files[i].Replace(LogFolderPath, "");
                    if (filename.Contains("SFLog"))
                    {
                        DateTime LastModifyDate = File.GetLastWriteTime(LogFolderPath + filename);
                        // For a name that is SFLog followed by eight digits, characters 5 to 12
                        // are those digits, read as the log's date.
                        DateTime Date = DateTime.ParseExact(filename.Substring(5, 8), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);

                        SpeedFanLogFile LogFile = new SpeedFanLogFile
                        {
                            FileName = filename,
                            LastModifyDate = LastModifyDate,
                            Date = Date
                        };
                        LogFiles.Add(LogFile);
                        // Only the first file's header is read; the columns of later files are
                        // mapped by position to these names.
                        if (LogFieldNames.Count == 0)
                        {
                            using (StreamReader fstreamReader = new StreamReader(LogFolderPath +filename))
                            {
                                string headerLine = fstreamReader.ReadLine();
                                string[] headerFields = headerLine.Split('\t');
                                foreach (string item in headerFields)
                                {
                                    LogFieldNames.Add(item);
                                }
                            }
                        }
                        LoadData(LogFile);
                    }
                }
            }
            // For example, if LogItems held 500 items and this pass added 20, handlers get 500 and
            // can read items 500 to 519.
            if (prelistId != LogItems.Count)
                NewDataLoadedEvent(prelistId);
        }

        public void CheckNew()
        {
            string[] files = Directory.GetFiles(LogFolderPath, "*.csv");
            Array.Sort(files, StringComparer.CurrentCulture);
            int prelistId = LogItems.Count;
            if ((files != null) && (files.Length > 0))
            {
                for (int i = 0; i < files.Length; i++)
                {
                    string filename = files[i].Replace(LogFolderPath, "");
                    if (filename.Contains("SFLog"))
                    {
                        DateTime LastModifyDate = File.GetLastWriteTime(LogFolderPath + filename);
                        // Files are matched by name alone, so a known file is never added twice.
                        if (!LogFiles.Any(x => x.FileName == filename))
                        {
                            DateTime Date = DateTime.ParseExact(filename.Substring(5, 8), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);

                            SpeedFanLogFile LogFile = new SpeedFanLogFile
                                                      {
                                                          FileName = filename,
                                                          LastModifyDate = LastModifyDate,
                                                          Date = Date
                                                      };
                            LogFiles.Add(LogFile);
                            LoadData(LogFile);
                        }
                        else
                        {
                            SpeedFanLogFile LogFile = LogFiles.First(x => x.FileName == filename);
                            // The new write time is stored only after LoadData, so a file whose
                            // read failed is not retried until its write time changes again.
                            if (LogFile.LastModifyDate != LastModifyDate)
                            {
                                LoadData(LogFile);
                                LogFile.LastModifyDate = LastModifyDate;
                            }
                        }
                        
                    }
                }
            }
            if (prelistId != LogItems.Count)
                NewDataLoadedEvent(prelistId);
        }

        public void LoadData(SpeedFanLogFile LogFile)
        {
            List<string> lines = null;

            bool success = false;
            int tries = 0;
            // A read can fail while the monitor is still writing the file, so it is retried up to
            // 10 times, 50 ms apart; if every try fails, lines stays null and nothing is loaded.
            while (!success & tries < 10)
            {
                try
                {
                    tries++;
                    lines = File.ReadAllLines(LogFolderPath + LogFile.FileName).ToList();
                    success = true;
                }
                catch
                {
                    System.Threading.Thread.Sleep(50);
                }
            }

            if (lines == null)
                return;
            // No new lines since the last read, so nothing is added.
            if (LogFile.LinesCount == lines.Count)
                return;
            // A folder without logs at Init takes the column names from the first file read here.
            if (LogFieldNames.Count == 0 && LogFile.LinesCount == 0)
                LogFieldNames.AddRange(lines[0].Split('\t'));

            int startLineNo = (LogFile.LinesCount == 0) ? 1 : LogFile.LinesCount;
            LogFile.LinesCount = lines.Count;
            for (int iLineNo = startLineNo; iLineNo < lines.Count; iLineNo++)
            {
                string line = lines[iLineNo];
                string[] fields = line.Split('\t');

                SpeedFanLogItem LogItem = new SpeedFanLogItem();
                LogItem.FileName = LogFile.FileName;
                LogItem.LineNo = iLineNo;
                try
                {
                    for (int i = 0; i < fields.Length; i++)
                    {
                        if (i == 0)
                        {
                            double XItem = Convert.ToDouble(fields[i]);
                            LogItem.XItem = XItem;
                            LogItem.Time = LogFile.Date.AddSeconds(XItem);
                        }
                        else
                        {
                            LogItem.YItems.Add(Convert.ToDouble(fields[i]));
                        }

                    }
                    // A row is added only if every field converts; if any field fails, the whole
                    // row is dropped. LinesCount has already moved past it, so the row is not read
                    // again.
                    LogItems.Add(LogItem);
                }
                catch(Exception e)
                {
                    // The message carries the line index, the file name and the exception text.
                    MessageEvent("Не удалось преобразовать строку (" + iLineNo + ") файла \"" + LogFile.FileName + "\" в значения! " + e.Message);
                }
            }
        }
    }

    /// <summary>
    /// One parsed data row: its source file and line index, its first-column value and time, and
    /// the rest of its columns in order.
    /// </summary>
    public class SpeedFanLogItem
    {
        public DateTime Time;
        public string FileName;
        public double XItem;
        public List<double> YItems;
        public int LineNo;

        public SpeedFanLogItem()
        {
            XItem = 0.0;
            YItems = new List<double>();
        }
    }

    /// <summary>
    /// Tracks one log file so that later polls can tell whether it changed and how far it was read.
    /// </summary>
    public class SpeedFanLogFile
    {
        public string FileName;
        public DateTime LastModifyDate;
        public DateTime Date;
        /// <summary>
        /// Lines read last time, header included; 0 means the file has not been loaded yet.
        /// </summary>
        public int LinesCount;

        public SpeedFanLogFile()
        {
        }
    }
}
