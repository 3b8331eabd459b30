/*
 * Drives a firmware upgrade of a connected detector. The constructor asks the detector for its
 * version, then scans a Firmware folder under the working directory for zip packages. It enables
 * upload for the first package whose text files name a matching version and which holds a
 * .welnonex file. Choosing a package through FirmwareSelectedCommand repeats that check. Start
 * runs a BackgroundWorker that reboots, erases, streams the file line by line and boot-tests the
 * detector, posting each step to OutputMessages, and the completion handler resets the flags and
 * records UploadResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.ComponentModel;
using System.IO;
using Ionic.Zip;
using Livewire316.Utilities;
using Livewire316.Models;
using AgdTerminal;
using ComsLibrary;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using AgdSpinner;
using Livewire316.Base;

namespace Livewire316.ViewModels
{
	internal class WindowFirmwareUploaderVM : PropertyChangedNotifier
	{

		public WindowFirmwareUploaderVM(Detector CurrentDetector)
		{
			DetectorHandler = CurrentDetector;
			// AddOutputMessage marshals onto this captured dispatcher, so the view model must be
			// built on the thread that owns the view bound to OutputMessages.
			this.dispatcher = Dispatcher.CurrentDispatcher;

			string response = "";

			if (DetectorHandler.SendCommand("*VER?", "#VER?", out response))
			{
				// The last split field containing MI-133 or MI133 wins; if the query fails or no
				// field matches, the default MI-133-X stays.
				string[] verParams = response.Split(DetectorHandler.StandardCommandDelimiters);

				foreach (string param in verParams)
				{
					if (param.Contains("MI-133") || param.Contains("MI133"))
					{
						FirmwareVersionCurrent = param;
					}
				}
			}
			// This scan must follow the version query because ExtractAndVerifyFirmware builds its
			// search key from FirmwareVersionCurrent. A missing folder just leaves CanUpload
			// false.
			string[] files = Directory.Exists(StandardFirmwareDirectory) ? Directory.GetFiles(StandardFirmwareDirectory, "*.zip", SearchOption.TopDirectoryOnly) : new string[0];

			foreach (string file in files)
			{
				if (ExtractAndVerifyFirmware(file))
				{
					CanUpload = true;
					break;
				}
			}
		}

		public ICommand ButtonClickCommand
		{
			get
			{
				if (_ButtonClickCommand == null)
				{
					_ButtonClickCommand = new RelayCommand(ProcessButtonClickCommand);
				}
				return _ButtonClickCommand;
			}
		}
		public ICommand FirmwareSelectedCommand
		{
			get
			{
				if (_FirmwareSelectedCommand == null)
				{
					_FirmwareSelectedCommand = new RelayCommand(ProcessFirmwareSelectedCommand);
				}
				return _FirmwareSelectedCommand;
			}
		}

		public string FirmwareVersionCurrent
		{
			get { return _FirmwareVersionCurrent; }
			set
			{
				_FirmwareVersionCurrent = value;
				RaisePropertyChanged("FirmwareVersionCurrent");
			}
		}
		public string FirmwareVersionNew
		{
			get { return _FirmwareVersionNew; }
			set
			{
				_FirmwareVersionNew = value;
				RaisePropertyChanged("FirmwareVersionNew");
			}
		}
		public bool CanUpload
		{
			get { return _canUpload; }
			set
			{
				_canUpload = value;
				RaisePropertyChanged("CanUpload");
			}
		}
		public bool UploadInProgress
		{
			get { return _uploadInProgress; }
			set
			{
				_uploadInProgress = value;
				RaisePropertyChanged("UploadInProgress");
			}
		}
		public int ProgressPercentage
		{
			get { return _progressPercentage; }
			set
			{
				_progressPercentage = value;
				RaisePropertyChanged("ProgressPercentage");
			}
		}
		public ObservableCollection<TerminalLine> OutputMessages
		{
			get { return _OutputMessages; }
			set { _OutputMessages = value; }
		}

		public string FirmwareFilePath
		{
			get { return _firmwareFilePath; }
			set
			{
				_firmwareFilePath = value;
				RaisePropertyChanged("FirmwareFilePath");
			}
		}
		public UploadResults UploadResult
		{
			get { return _uploadResult; }
			set
			{
				_uploadResult = value;
				RaisePropertyChanged("UploadResult");
			}
		}

		RelayCommand _ButtonClickCommand;
		RelayCommand _FirmwareSelectedCommand;

		private string _FirmwareVersionCurrent = "MI-133-X";
		private string _FirmwareVersionNew = "MI-133-X";
		private bool _canUpload = false;
		private bool _uploadInProgress = false;
		private int _progressPercentage = 0;
		public ObservableCollection<TerminalLine> _OutputMessages = new ObservableCollection<TerminalLine>();
		private Dispatcher dispatcher;

		private Detector DetectorHandler;
		/// <summary>
		/// Evaluated once, when the type is first used, so later changes of the working directory
		/// do not move it.
		/// </summary>
		private readonly static string StandardFirmwareDirectory = string.Format("{0}\\Firmware", Directory.GetCurrentDirectory());

		private string _firmwareFilePath = "";
		private UploadResults _uploadResult = UploadResults.NotAttempted;

		public enum UploadResults
		{
			Succeeded,
			Failed,
			NotAttempted
		}

		private void AddOutputMessage(string Message, bool isPrompt)
		{
			// BeginInvoke queues the call and returns at once, so the worker never waits for the
			// UI; the queued call then takes the direct path below.
			if (Thread.CurrentThread != dispatcher.Thread)         //If on separate thread, invoke to main thread
			{
				dispatcher.BeginInvoke((Action)(() =>
				{
					AddOutputMessage(Message, isPrompt);
				}));
				return;
			}
			TerminalLine newLine = new TerminalLine();

			newLine.IsCommand = isPrompt;
			newLine.Text = Message;

			OutputMessages.Add(newLine);
		}
		private void ProcessFirmwareSelectedCommand(object param)
		{
			// A null or non-string parameter becomes null, for which File.Exists is false, so it
			// is reported as invalid.
			string FirmwareDirectory = param as string;

			if (ExtractAndVerifyFirmware(FirmwareDirectory))
			{
				CanUpload = true;
			}
			else
			{
				CanUpload = false;
				Mediator.Instance.SendMessage("MessageBox Window", "Error\r\rFirmware file invalid or corrupt");
			}
		}
		private void ProcessButtonClickCommand(object param)
		{
			string buttonPressed = param as string;

			// Only "Start" is handled. CanUpload stays false until bwUpload_RunWorkerCompleted
			// restores it, whatever the outcome.
			switch (buttonPressed)
			{
				case "Start":
					CanUpload = false;
					UploadInProgress = true;
					BackgroundWorker bw = new BackgroundWorker();
					bw.DoWork += new DoWorkEventHandler(bwUpload_DoWork);
					bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwUpload_RunWorkerCompleted);
					bw.RunWorkerAsync();
					break;
			}
		}

		private bool ExtractAndVerifyFirmware(string ZipFilePath)
		{
			bool validContents = false;
			// Strips the last dash-separated part to get the family key, e.g. MI-133-12 gives
			// MI-133; a current version that lacks MI-133 falls back to MI-133.
			string currentVer = FirmwareVersionCurrent.Contains("MI-133") ? FirmwareVersionCurrent.Remove(FirmwareVersionCurrent.LastIndexOf('-')) : "MI-133";

			if (File.Exists(ZipFilePath))
			{
				try
				{
					using (ZipFile zip = ZipFile.Read(ZipFilePath))
					{
						// The fixed temp folder is wiped and re-extracted on every call, so only
						// the most recently checked package's files exist there.
						string workingDirectory = string.Format("{0}Firmware316", Path.GetTempPath());

						if (Directory.Exists(workingDirectory))
						{
							Directory.Delete(workingDirectory, true);
						}

						zip.ExtractAll(workingDirectory, ExtractExistingFileAction.OverwriteSilently);

						string[] files = Directory.GetFiles(workingDirectory, "*.txt", SearchOption.TopDirectoryOnly);

						foreach (string file in files)
						{
							/* Read in Version Key */
							using (StreamReader streamReader = new StreamReader(file))
							{
								string fileLine = "";
								while ((fileLine = streamReader.ReadLine()) != null)
								{
									if (fileLine.Contains(currentVer))
									{
										// Skips the 6-character key plus one separator and keeps
										// up to two digits, e.g. "MI-133-07" yields MI-133-07.
										// Non-digits in those two positions are dropped, and any
										// later matching line overwrites the result.
										int searchStart = fileLine.IndexOf(currentVer) + 7;
										string versionNumber = "";

										for (int i = searchStart; i < searchStart + 2 && i < fileLine.Length; i++)
										{
											int number = 0;
											if (int.TryParse(fileLine[i].ToString(), out number))
											{
												versionNumber += fileLine[i];
											}
										}
										FirmwareVersionNew = currentVer + "-" + versionNumber;
										validContents = true;
									}
									else if (fileLine.Contains(currentVer.Replace("-", "")))
									{
										// Same as above for the dashless key: 5 characters plus
										// one separator, e.g. "MI133_07" yields MI-133-07, because
										// the stored version uses the dashed key.
										int searchStart = fileLine.IndexOf(currentVer.Replace("-", "")) + 6;
										string versionNumber = "";

										for (int i = searchStart; i < searchStart + 2 && i < fileLine.Length; i++)
										{
											int number = 0;
											if (int.TryParse(fileLine[i].ToString(), out number))
											{
												versionNumber += fileLine[i];
											}
										}
										FirmwareVersionNew = currentVer + "-" + versionNumber;
										validContents = true;
									}
								}
							}
						}

						// A version line alone is not enough: the package must also hold a
						// .welnonex file, and the first one found is used.
						if (validContents)
						{
							string[] welnonexFiles = Directory.GetFiles(workingDirectory, "*.welnonex", SearchOption.TopDirectoryOnly);
							if (welnonexFiles.Length > 0)
							{
								FirmwareFilePath = welnonexFiles[0];
								return true;
							}
						}
					}
				}
				catch (ZipException) { }
			}
			// Reached for a missing path, an unreadable zip, no matching version line or no
			// .welnonex file; other exceptions, such as I/O errors, are not caught here.
			return false;
		}

		private void bwUpload_DoWork(object sender, DoWorkEventArgs e)
		{
			string result = "";
			AddOutputMessage("> Rebooting detector...", true);

			// Each step runs only if the previous one got its expected reply; the first failure
			// falls through and sets Result to false, so later steps are never sent.
			if (DetectorHandler.SendCommand("*REBOOT!", "DSP Software version", out result, 20000))
			{
				AddOutputMessage("Reboot Complete", false);
				AddOutputMessage("> Erasing Current Firmware...", true);

				System.Threading.Thread.Sleep(1000);

				if (DetectorHandler.SendCommand("*ERASEFLASH!", "#ERASEFLASH!OK", 20000))
				{
					AddOutputMessage("Erase Complete", false);
					AddOutputMessage("> Uploading New Firmware...", true);

					if (TransmitFirmwareFile())
					{
						AddOutputMessage("Transfer Complete", false);
						AddOutputMessage("> Boot Testing New Firmware...", true);

						System.Threading.Thread.Sleep(1000); 

						if (DetectorHandler.SendCommand("*LOADAPP!", "316", 10000))
						{
							e.Result = true;
							return;
						}
					}
				}
			}
			e.Result = false;
		}
		private bool TransmitFirmwareFile()
		{
			List<string> fwFile = new List<string>();

			using (StreamReader sr = new StreamReader(FirmwareFilePath))
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					fwFile.Add(line);
				}
			}

			// A file with no lines is reported through the Mediator and fails the upload.
			if (fwFile.Count > 0)
			{
				for (int lineNumber = 0; lineNumber < fwFile.Count; lineNumber++)
				{
					DetectorHandler.SendCommand(fwFile[lineNumber]);
					// Progress is the share of lines sent before this one, e.g. 4 lines report 0,
					// 25, 50, 75; the completion handler resets it to 0.
					ProgressPercentage = Convert.ToInt32(Math.Round(100.0 / fwFile.Count * lineNumber));
				}
				return true;
			}
			Mediator.Instance.SendMessage("MessageBox Window", "Warning\r\rCould not find file.");
			return false;
		}

		private void bwUpload_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			ProgressPercentage = 0;
			UploadInProgress = false;
			CanUpload = true;

			// Error is tested first because reading Result after DoWork has thrown would itself
			// throw.
			if (e.Error == null && (bool)e.Result)
			{
				UploadResult = UploadResults.Succeeded;
				AddOutputMessage("Firmware Upload Complete", false);
				Mediator.Instance.SendMessage("MessageBox Window", "Operation Complete\r\rFirmware Upload Completed Successfully");
			}
			else
			{
				UploadResult = UploadResults.Failed;
				AddOutputMessage("Firmware Upload Failed", false);
				Mediator.Instance.SendMessage("MessageBox Window", "Warning\r\rFirmware Upload Failed");
			}
		}
	}
}
