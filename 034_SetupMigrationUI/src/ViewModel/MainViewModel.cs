/*
 * Loads a source setup file, converts it and saves the result, with each slow step run on a
 * background thread behind a modal dialog. Changing the source path derives a suggested output
 * path next to it. Convert fills _LastImportResult on the worker thread and reads it after the
 * dialog closes, then publishes ResultData, which Save turns into a log file. Only
 * InitializeCommand exists after construction; the other three commands stay null until Initialize
 * runs.
 */
namespace SetupMigration.UI.ViewModel
{
    #region Using Directive

    using GLibNET.WPF;
    using ElleviaControls.Resources;
    using Model;
    using Path = System.IO.Path;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Input;
    using Utilities;

    #endregion

    /// <summary>
    /// Main ViewModel.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        private string _GscServerSetupPath;
        private string _ElleviaServerSetupPath;
        private readonly MigrationController _MigrationController = new MigrationController();

        /// <summary>
        /// Starts at None; Convert treats a null value as FileOpenFailed.
        /// </summary>
        private GscSetupImportResult? _LastImportResult = GscSetupImportResult.None;

        /// <summary>
        /// Constructor
        /// </summary>
        public MainViewModel()
        {
            // Executing this command is what creates the other commands and sets the default
            // paths.
            InitializeCommand = new RelayCommand(param => Initialize(), param => true);
        }

        #region Properties
        /// <summary>
        /// Gets and sets the source setup file path.
        /// </summary>
        public string GscServerSetupPath
        {
            get => _GscServerSetupPath;
            set
            {
                // Every assignment recomputes ElleviaServerSetupPath, replacing any output path
                // the user typed earlier.
                _GscServerSetupPath = value;
                GscServerSetupPathChanged();
            }
        }
        /// <summary>
        /// Gets and sets the target setup file path.
        /// </summary>
        public string ElleviaServerSetupPath
        {
            get => _ElleviaServerSetupPath;
            // Raises no change notification; GscServerSetupPathChanged raises it after assigning.
            set => _ElleviaServerSetupPath = value;
        }
        /// <summary>
        /// Gets and sets the result data of the Setup Migration Control;
        /// </summary>
        public ResultTree ResultData { get; private set; }
        /// <summary>
        /// Gets the result which is the last "Import Gsc Setup".
        /// </summary>
        public GscSetupImportResult? LastImportResult => _LastImportResult;
        #endregion

        #region Command
        /// <summary>
        /// Gets and sets the Command which is executed on UserControl Load.
        /// </summary>
        public ICommand InitializeCommand { get; set; }
        /// <summary>
        /// Gets and sets the Command which is executed for opening a dialog to choose GscSetup.set.
        /// </summary>
        public ICommand OpenFileFolderCommand { get; set; }
        /// <summary>
        /// Gets and sets the Command which is executed for conversion of the selected Gsc setup file (to Ellevia File).
        /// </summary>
        public ICommand ConvertCommand { get; set; }
        /// <summary>
        /// Gets and sets the Command which is executed for saving the converted Ellevia File in the given location.
        /// </summary>
        public ICommand SaveCommand { get; set; }
        #endregion

        #region Functions
        private void Initialize()
        {
            try
            {
                // CanExecute is always true, so Convert checks for the file itself and Save relies
                // on the controller.
                OpenFileFolderCommand = new RelayCommand(param => OpenFileFolder(), param => true);
                ConvertCommand = new RelayCommand(param => Convert(), param => true);
                SaveCommand = new RelayCommand(param => Save(), param => true);
            }
            #region Exceptions
            catch (Exception ex) { DebugOut(ex.Message, MethodBase.GetCurrentMethod().Name); }
            #endregion

            // Writes the backing fields directly so the setter does not derive an output path,
            // keeping the example output path instead.
            _GscServerSetupPath = GetExampleInputPath();
            _ElleviaServerSetupPath = GetExampleOutputPath();

            _MigrationController.Initialize();

            // By the INotifyPropertyChanged convention, an empty name tells bindings that every
            // property changed, including the new commands.
            NotifyPropertyChanged("");
        }

        private static string GetExampleInputPath()
        {
            var commonDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(commonDataPath, @"GeViScope\GscServer\GscSetup.set");
        }
        private string GetExampleOutputPath()
        {
            var commonDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(commonDataPath, @"Ellevia\Server\ElleviaSetup.set");
        }

        private void GscServerSetupPathChanged()
        {
            try
            {
                // Quotes are trimmed and variables expanded as in FilePathExistValidator. Inputs
                // of two characters or fewer, such as "C:", throw into the catch, which clears the
                // output path.
                string path = Environment.ExpandEnvironmentVariables(GscServerSetupPath.Trim().Trim('"'));
                if (path.Length <= 2)
                    throw new Exception();
                
                // GetAttributes throws for a path that does not exist, so only an existing file or
                // directory yields a suggestion. A directory becomes the output path unchanged.
                if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
                    ElleviaServerSetupPath = path;
                else
                {
                    var pathDir = new FileInfo(path).Directory;
                    string pathFileName = Path.GetFileName(path);
                    // For example, C:\Data\GscSetup.set gives C:\Data\G-Core - GscSetup.set.
                    if (pathDir != null)
                        ElleviaServerSetupPath = Path.Combine(pathDir.FullName, (pathFileName == "") ? "" : "G-Core - " + pathFileName);
                }
            }
            catch (Exception) { ElleviaServerSetupPath = string.Empty; }

            // Raised once on every path through the method, including the failure that cleared the
            // value.
            NotifyPropertyChanged(GetPropertyName(() => ElleviaServerSetupPath));
        }
        private void OpenFileFolder()
        {
            OpenFileDialog ofd = new OpenFileDialog
            {
                Filter = Properties.Resources.GscSetupImportFileExtensionFilter
            };

            DialogResult dr = ofd.ShowDialog();
            if (dr == DialogResult.OK)
            {
                GscServerSetupPath = ofd.FileName;
                // The setter notifies only for the derived output path, so the source path's own
                // notification is raised here.
                NotifyPropertyChanged(GetPropertyName(() => GscServerSetupPath));
            }
        }

        private void Convert()
        {
            // Clears a previous result before a new run. On the first run ResultData is still null
            // and nothing is reset.
            if(ResultData != null)
            {
                ResultData = ResultTree.Empty();
                NotifyPropertyChanged(GetPropertyName(() => ResultData));
                _LastImportResult = GscSetupImportResult.None;
                NotifyPropertyChanged(GetPropertyName(() => LastImportResult));
            }

            var path = Environment.ExpandEnvironmentVariables(GscServerSetupPath.Trim().Trim('"'));
            
            // A missing file returns with no dialog and without raising the LastImportResult
            // notification at the end.
            if (!File.Exists(path))
                return;

        // The load runs on the worker thread. Its bool result is ignored; the switch reads
        // whatever _LastImportResult holds after the modal closes.
        DialogHelper.DoWorkWithModal(
          progress =>
          {
            progress.Report(string.Format(ElleviaStringTable.GetResourceString("str_Setup_ReadingConfig")));
            _LastImportResult = _MigrationController.LoadGscSetupFile(path);
          },
          ElleviaStringTable.GetResourceString("str_Gerneral_Information"));

            // Cases not listed, such as None, show no dialog and fall through to the notification.
            switch (LastImportResult ?? GscSetupImportResult.FileOpenFailed)
            {
                case GscSetupImportResult.FileOpenFailed:
                    DialogHelper.ShowModal("Error", "Failed to open the file!");
                    break;
                case GscSetupImportResult.FileNotFound:
                    DialogHelper.ShowModal("Error", "File not found!");
                    break;
                case GscSetupImportResult.InvalidSetup:
                    DialogHelper.ShowModal("Error", "Invalid Gsc setup file!");
                    break;
                case GscSetupImportResult.Complete:
                    // Conversion runs only after a complete load; every other result just shows
                    // its error dialog. A conversion that threw shows no result.
                    if (!DialogHelper.DoWorkWithModal(
                        progress =>
                        {
                            progress.Report("Converting setup...");
                            _MigrationController.Convert();
                        },
                        ElleviaStringTable.GetResourceString("str_Gerneral_Information")))
                        break;

                    // Built from the list the controller filled during the conversion above.
                    ResultData = ResultTree.Parse(_MigrationController.IntermediatedConversionDataList);
                    NotifyPropertyChanged(GetPropertyName(() => ResultData));
                    break;
            }

            NotifyPropertyChanged(GetPropertyName(() => LastImportResult));
        }
        private void Save()
        {
            // Stays null if Save throws on the worker thread. DoWorkWithModal then shows the
            // exception, and the final dialog reports failure.
            bool? saveResult = null;
            string dialogHeader = ElleviaStringTable.GetResourceString("str_Gerneral_Information");
            DialogHelper.DoWorkWithModal(
                progress =>
                {
                    progress.Report(string.Format(ElleviaStringTable.GetResourceString("str_Setup_SavingConfig")));
                    saveResult = _MigrationController.Save(ElleviaServerSetupPath);
                },
                dialogHeader);

            // The log lands next to the output with the extension swapped, e.g. ElleviaSetup.set gives
            // ElleviaSetup.log.
            string logPath = Path.ChangeExtension(ElleviaServerSetupPath, "log");
            try
            {
                // Before any successful conversion ResultData is null, so this throws and the
                // catch shows the log failure dialog.
                var logText = ResultData.AsLogTxt();
                File.WriteAllText(logPath, logText);
            }
            catch (Exception ex)
            {
                DialogHelper.ShowModal("Failed to write the log.", ex.Message);
            }

            // Shown after the log attempt whether or not the log was written.
            DialogHelper.ShowModal(dialogHeader,
                saveResult == true
                    ? string.Format(ElleviaStringTable.GetResourceString("str_SetupMigration_SuccessfullySavedAt"), ElleviaServerSetupPath)
                    : string.Format(ElleviaStringTable.GetResourceString("str_SetupMigration_FailedToSaveSetupAt"), ElleviaServerSetupPath));
        }
        #endregion
    }
}
