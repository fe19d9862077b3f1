/*
 * Backs a WPF view that lists the user's profiles and the device's on-board memory slots, and lets
 * profiles be dragged from the list into a slot or from one slot to another. The constructor wires
 * the commands and starts InitializeOBM, which builds one JillOnBoardMemory per slot from the
 * on-board memory service and then calls UpdateStoredMacrosList to rebuild the macro rows and the
 * free-memory figure. Drop, Overwrite and DeleteOnBoardProfile write to the device through
 * OnBoardMemClient and copy each result into the slot objects. They also record the profile id in
 * UtilityFunctions.OBMProcessingProfilesIds and recolour the memory icon when the selected profile
 * is involved. A drop onto an occupied slot is held in the dropInfo field until OverwriteCommand
 * or CancelCommand resolves it. Adding, deleting and duplicating a profile run on background tasks
 * and switch to the dispatcher for collection changes and the busy animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtelin.Synapse3.ViewModelCommon;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Ixtelin.Synapse3.Model;
using Ixtelin.Synapse3.Common;
using Contract.Common;
using Contract.OnBoardMemLib;
using LightingStudio.WPF.DragDrop;
using System.Windows;
using System.Windows.Media;
using Common.OnBoardMemLib;
using System.Windows.Controls;
using System.Windows.Shapes;
using Ixtelin.Synapse3.Logging;
using Ixtelin.Synapse3.NewMouseSensitivityViewModel;
using Ixtelin.Synapse3.BatteryIndicatorVM;

namespace Ixtelin.Synapse3.Advanced.ViewModel
{
    /// <summary>
    /// DragOver and Drop are implemented explicitly, so they can only be called through the
    /// IDropTarget interface.
    /// </summary>
    public class JillVM : ObservableObject, IDropTarget
    {
        /// <summary>
        /// Holds the profile list, the selected profile, the slot list, the stored-macro rows,
        /// AvailableMem and the popup state; most properties of this view model read and write
        /// through it.
        /// </summary>
        Model.JillModel objJill;
        Model.CalibrationModel objCalibration;

        /// <summary>
        /// A drop that landed on an occupied slot and is waiting for the user to confirm or cancel.
        /// Overwrite reads it, and both Overwrite and CancelOverwrite clear it. Null means nothing
        /// is pending.
        /// </summary>
        IDropInfo dropInfo;
        /// <summary>
        /// While true, EditProfile skips the rename and only re-sorts the list. EditProfile sets it
        /// back to false on every path through it.
        /// </summary>
        bool isEscapeKey;

        bool updateBindings;
        /// <summary>
        /// Turned off while an overwrite prompt is open. It is turned back on by Overwrite,
        /// CancelOverwrite and InitializeOBM.
        /// </summary>
        bool isDraggingEnabled;

        /// <summary>
        /// Localised placeholder used as the profile name of an empty slot. AddDragHereText fills
        /// it once, in the constructor.
        /// </summary>
        string Dragheretext;

        /// <summary>
        /// The view whose element named customizeTabBusyAnimation is made visible during device
        /// writes. It may be null, in which case every busy-animation step is skipped.
        /// </summary>
        UserControl jillMainControl;
        /// <summary>
        /// Hash of the signed-in user's id, set by InitializeOBM and compared with each slot's
        /// stored id to decide SlotBelongToActiveUser. It is null until InitializeOBM has fetched
        /// it.
        /// </summary>
        string currentUserIxtelinIDHash;

        /// <summary>
        /// Shape whose Fill shows the colour of the slot that holds the selected profile; when it
        /// is null, all recolouring is skipped.
        /// </summary>
        Path memoryIcon;
        NewMouseSensitivityStageViewModel m_SensitivityStageViewModel;
        BatteryIndicatorVM.BatteryIndicatorVM batteryDetailsDataContext;
        /// <summary>
        /// Single-entry semaphore that serialises UpdateStoredMacrosList. SemaphoreSlim is not
        /// re-entrant, so code that already holds it must not call that method again and wait for
        /// it.
        /// </summary>
        readonly SemaphoreSlim storedMacrosListLock = new SemaphoreSlim(1, 1);
        
        /// <summary>
        /// Number of slots built and scanned. It starts at 4 and InitializeOBM replaces it with the
        /// device's MaxProfiles. UtilityFunctions.onBoardMemSlotColors must hold at least this many
        /// entries, because slot i uses entry i - 1.
        /// </summary>
        public int MaxObmProfiles { get; internal set; } = 4;

        public JillVM(UserControl control,Path memoryIcon)
        {
            //Load Jill UI
            jillMainControl = control;
            this.memoryIcon = memoryIcon;
            // Both models exist before InitializeOBM starts, because that background work fills
            // GetJill.JillOnBoardMemoryList.
            objJill = new Model.JillModel();
            objCalibration = new Model.CalibrationModel();
            // Must run before InitializeOBM, which copies Dragheretext into every empty slot.
            AddDragHereText();
            dropInfo = null;
            updateBindings = false;
            isDraggingEnabled = true;
            //Add Commands
            CreateAddProfileCommand();  
            CreateDeleteProfileCommand();
            CreateEditProfileCommand();
            CreateDuplicateProfileCommand();
            CreateCancelCommand();
            CreateOverwriteCommand();
            CreateDeleteButtonPressedCommand();
            CreateCancelDeleteCommand();
            CreateDeleteOnBoardProfileCommand();
            CreateOpenResetWindowCommand();

            // InitializeBatteryDetails is async void, so the constructor continues without waiting
            // for the battery to load.
            InitializeBatteryDetails();

            // Runs InitializeOBM on the thread pool so that the login-id lookup does not hold up
            // the constructor.
            Task.Run(async () => { await InitializeOBM(); });
        }      

        public CalibrationModel GetSetCalibrationModel
        {
            get { return objCalibration; }
            set
            {
                // Notifies only when a different instance is assigned.
                if (objCalibration != value)
                {
                    objCalibration = value;
                    OnPropertyChanged(nameof(GetSetCalibrationModel));
                }
            }
        }
        /// <summary>
        /// Notifies on every set, even when the same instance is assigned again.
        /// </summary>
        public NewMouseSensitivityStageViewModel SensitivityStageViewModel
        {
            get { return m_SensitivityStageViewModel; }
            set { m_SensitivityStageViewModel = value; OnPropertyChanged(nameof(SensitivityStageViewModel)); }
        }
        /// <summary>
        /// Creates the sensitivity view model on the first call and again after Unload has cleared
        /// it. On any other call it asks the existing instance to reload with OnLoad.
        /// </summary>
        public void LoadNewMouseSensitivityStage()
        {

            if (SensitivityStageViewModel == null)
            {
                SensitivityStageViewModel = new NewMouseSensitivityStageViewModel();
            }
            else
            {
                SensitivityStageViewModel.OnLoad();
            }
        }

        /// <summary>
        /// Tears down the sensitivity view model and stops the battery timers.
        /// BatteryDetailsDataContext itself stays assigned, so InitializeBatteryDetails would reuse
        /// it.
        /// </summary>
        public void Unload()
        {
            SensitivityStageViewModel?.UnLoad();
            SensitivityStageViewModel = null;
            UnloadBatteryDetails();
        }

        /// <summary>
        /// AddProfile sets this to true once the service returns a profile with a non-empty name;
        /// nothing in this class sets it back.
        /// </summary>
        public bool IsProfileAdded { get; set; }


        /// <summary>
        /// The setter always notifies, so setting true after each drop, delete or overwrite
        /// refreshes the bindings even when the value was already true.
        /// </summary>
        public bool UpdateBindings 
        {
            get { return updateBindings; }
            set
            {
                updateBindings = value;
                OnPropertyChanged("UpdateBindings");
            }
        }

        public bool IsDraggingEnabled 
        {
            get { return isDraggingEnabled; }
            set
            {
                isDraggingEnabled = value;
                OnPropertyChanged("IsDraggingEnabled");
            }
        }

        public JillModel GetJill
        {
            get { return objJill; }
            set
            {
                objJill = value;
                OnPropertyChanged("GetJill");
            }
        }

        /// <summary>
        /// When the model's list has entries, the getter returns a new collection sorted by
        /// ProfileNameLocal that holds the same JillProfile objects. Adding to or removing from
        /// that copy does not change the model. When the list is empty, the getter returns the
        /// model's own collection.
        /// </summary>
        public ObservableCollection<JillProfile> GetProfileList
        {
            get 
            {
                if (objJill.GetProfileList.Count > 0)
                {
                    return new ObservableCollection<JillProfile>(objJill.GetProfileList.OrderBy(o => o.ProfileNameLocal));
                }
                else
                {
                    return objJill.GetProfileList; 
                }
            }
            // Notifies only when a different collection instance is given. The re-sorts elsewhere
            // in this class always pass a freshly built collection, which always counts as
            // different.
            set
            {
                if (objJill.GetProfileList != value)
                {
                    objJill.GetProfileList = value;
                    OnPropertyChanged("GetProfileList");
                }
            }
        }

        /// <summary>
        /// Changing the selection starts a rebuild of the stored-macro rows. The returned task is
        /// not awaited, so the setter returns before the rebuild finishes.
        /// </summary>
        public JillProfile SelectedProfile
        {
            get { return objJill.SelectedProfile; }
            set
            {
                if (objJill.SelectedProfile != value)
                {
                    objJill.SelectedProfile = value;
                    OnPropertyChanged("SelectedProfile");

                    UpdateStoredMacrosList();
                }
            }
        }

        public BatteryIndicatorVM.BatteryIndicatorVM BatteryDetailsDataContext
        {
            get
            {
                return batteryDetailsDataContext;
            }
            set
            {
                batteryDetailsDataContext = value;
                OnPropertyChanged("BatteryDetailsDataContext");
            }
        }
        public bool IsEscapeKey
        {
            get { return isEscapeKey; }
            set 
            {
                // Notifies only when the value really changes.
                if (isEscapeKey != value)
                {
                    isEscapeKey = value;
                    OnPropertyChanged("IsEscapeKey");
                }
            }
        }

        public ICommand UnLoadedCommand { get; set; }
        
        public ICommand OpenResetWindowCommand { get; internal set; }
        void CreateOpenResetWindowCommand()
        {
            OpenResetWindowCommand = new RelayCommand(OpenResetWindow);
        }

        public ICommand AddProfileCommand { get; internal set; }
        void CreateAddProfileCommand()
        {
            AddProfileCommand = new RelayCommand(AddProfile);
        }

        public ICommand DeleteProfileCommand { get; internal set; }
        void CreateDeleteProfileCommand()
        {
            DeleteProfileCommand = new RelayCommand(DeleteProfile);
        }

        public ICommand EditProfileCommand { get; internal set; }
        void CreateEditProfileCommand()
        {
            EditProfileCommand = new RelayCommand(EditProfile);
        }

        public ICommand DeleteOnBoardProfileCommand { get; internal set; }
        void CreateDeleteOnBoardProfileCommand()
        {
            DeleteOnBoardProfileCommand = new RelayCommand(DeleteOnBoardProfile);
        }

        public ICommand CancelCommand { get; internal set; }
        void CreateCancelCommand()
        {
            CancelCommand = new RelayCommand(CancelOverwrite);
        }
        /// <summary>
        /// Resolves a held drop without writing to the device. It hides the overwrite prompt on the
        /// slot passed as the command parameter, forgets the pending drop and re-enables dragging.
        /// The parameter must be a JillOnBoardMemory, because the next line dereferences the result
        /// of the as-cast.
        /// </summary>
        void CancelOverwrite(object obj)
        {
            JillOnBoardMemory iSlot = obj as JillOnBoardMemory;
            iSlot.Dropped = false;
            dropInfo = null;
            IsDraggingEnabled = true;
        }

        public ICommand OverwriteCommand { get; internal set; }
        void CreateOverwriteCommand()
        {
            OverwriteCommand = new RelayCommand(Overwrite);
        }

        public ICommand DeleteButtonPressedCommand { get; internal set; }
        void CreateDeleteButtonPressedCommand()
        {
            DeleteButtonPressedCommand = new RelayCommand(DeleteButtonPressed);
        }
        /// <summary>
        /// Marks the slot as waiting for delete confirmation. While DeletePressed is true,
        /// DropItemValidation rejects drops onto that slot. The cast throws InvalidCastException if
        /// the parameter is not a JillOnBoardMemory.
        /// </summary>
        void DeleteButtonPressed(object obj)
        {
            ((JillOnBoardMemory)obj).DeletePressed = true;
        }

        public ICommand CancelDeleteCommand { get; internal set; }
        void CreateCancelDeleteCommand()
        {
            CancelDeleteCommand = new RelayCommand(CancelDelete);
        }
        /// <summary>
        /// Clears the confirmation state set by DeleteButtonPressed, so drops onto the slot can
        /// pass validation again.
        /// </summary>
        void CancelDelete(object obj)
        {
            ((JillOnBoardMemory)obj).DeletePressed = false;
        }

        public ICommand DuplicateProfileCommand { get; internal set; }
        void CreateDuplicateProfileCommand()
        {
            DuplicateProfileCommand = new RelayCommand(DuplicateProfile);
        }

        /// <summary>
        /// give functionality to show the resx text in Dictionary
        /// </summary>
        public void AddDragHereText()
        {
            // Uses the English dictionary only for the en-US culture and the other dictionary for
            // every other culture. First throws InvalidOperationException if the chosen dictionary
            // has no Drag_Here key, and since this runs in the constructor, that exception would
            // abort construction.
            if(ApplicationSetting.GetApplicationSettingInstance().CurrentCulture=="en-US")
            {
                Dragheretext = ApplicationSetting.GetApplicationSettingInstance().EnglishDictionary.Where(x => x.Key == "Drag_Here").First().Value;
            }
            else
            {
                Dragheretext = ApplicationSetting.GetApplicationSettingInstance().OthersDictionary.Where(x => x.Key == "Drag_Here").First().Value;
            }
        }

        /// <summary>
        /// Only raises the shared reset-window event; the command parameter is ignored.
        /// </summary>
        void OpenResetWindow(object obj)
        {
            Common.UtilityFunctions.RaiseOpenResetWindowEvent();
        }

        /// <summary>
        /// Creates the battery view model only if none exists, then loads it. Because the method is
        /// async void, callers cannot await the load.
        /// </summary>
        async void InitializeBatteryDetails()
        {
            if (BatteryDetailsDataContext == null)
            {
                BatteryDetailsDataContext = new BatteryIndicatorVM.BatteryIndicatorVM();
            }

            await BatteryDetailsDataContext.LoadBattery(false);
        }

        /// <summary>
        /// Stops the timers only; the battery view model stays assigned.
        /// </summary>
        void UnloadBatteryDetails()
        {
            if (BatteryDetailsDataContext != null)
            {
                BatteryDetailsDataContext.StopTimers();
            }
        }

        /// <summary>
        /// Fetches and hashes the login id first, then rebuilds the slot list and refreshes the
        /// macros inside a lambda queued on the UI dispatcher.
        /// </summary>
        public async Task InitializeOBM()
        {
            RzLogger.WriteLine("JillVM InitializeOBM Called");
            {
                currentUserIxtelinIDHash = await AccountsClient.Instance().GetIxtelinUserLoginId();
                // The raw id is replaced by its hash straight away, so only the hash is kept in
                // the field.
                currentUserIxtelinIDHash = OnboardMemMD5.GetHash(currentUserIxtelinIDHash);

                await Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    IsDraggingEnabled = true;

                    var iCurrentDevice = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;

                    using (OnBoardMemClient client = new OnBoardMemClient())
                    {
                        // If the service returns null, the existing slot list is left unchanged
                        // and only the macro refresh below runs.
                        var objResultOnBoardMemoryInfo = await client.GetByDeviceHandleAsync(iCurrentDevice.Handle);

                        if (objResultOnBoardMemoryInfo != null)
                        {
                            // The list is cleared before it is refilled, so calling this again
                            // does not duplicate slots.
                            GetJill.JillOnBoardMemoryList.Clear();
                            MaxObmProfiles = objResultOnBoardMemoryInfo.MaxProfiles;
                            // AvailableMemory is rounded with midpoints away from zero, so 37.5
                            // becomes 38 and 36.4 becomes 36. UpdateStoredMacrosList, called
                            // further down, then sets AvailableMem to 100 and recomputes it.
                            GetJill.AvailableMem = Convert.ToInt32(Math.Round(Convert.ToDecimal(objResultOnBoardMemoryInfo.AvailableMemory), MidpointRounding.AwayFromZero));

                            // Slots are 1-based: with MaxObmProfiles = 4 this builds slots 1 to 4
                            // using colours 0 to 3. A slot object is built for every index,
                            // whether or not the device reports a profile for it.
                            for (int i = 1; i <= MaxObmProfiles; ++i)
                            {
                                var objJillOnBoardMemory = new JillOnBoardMemory() { CircleColor = UtilityFunctions.onBoardMemSlotColors[i - 1], Index = i, Dropped = false, DeletePressed = false, DropDownZone = false };
                                // Find returns the device slot with this index, or null when the
                                // device holds nothing there.
                                OnBoardMemSlot objOnBoardMemSlot = objResultOnBoardMemoryInfo.OnBoardMemSlots.Find(s => s.Index == i);
                                if (objOnBoardMemSlot != null)
                                {
                                    objJillOnBoardMemory.Profile = new JillProfile() { DeviceProfile = objOnBoardMemSlot.Profile, ProfileNameLocal = objOnBoardMemSlot.Profile.Name };
                                    objJillOnBoardMemory.ProfileAssigned = true;
                                    // Ownership decides whether the slot accepts drops: a slot
                                    // written by another account is still shown, but
                                    // DropItemValidation refuses it as a source or a target.
                                    objJillOnBoardMemory.SlotBelongToActiveUser = OnboardMemMD5.CompareHashes(currentUserIxtelinIDHash, objOnBoardMemSlot.IxtelinID);
                                }
                                else
                                {
                                    // An empty slot gets a new blank Profile and the placeholder
                                    // name. SlotBelongToActiveUser is not set on this path,
                                    // whereas UpdateOnBoardMemorySlotsInfo sets it to true for
                                    // empty slots.
                                    objJillOnBoardMemory.Profile = new JillProfile() { DeviceProfile = new Profile(), ProfileNameLocal = Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                                    //[HACK] Name is set to Drag_Here, which is known as the Profile Name should not be changed.
                                    objJillOnBoardMemory.ProfileAssigned = false;
                                }

                                GetJill.JillOnBoardMemoryList.Add(objJillOnBoardMemory);
                            }
                        }
                    }
                    // Runs even when the memory info was null, so the macro rows and the free
                    // memory are refreshed on every initialisation.
                    await UpdateStoredMacrosList();

                    RzLogger.WriteLine("JillVM InitializeOBM Completed");
                }), null);
            }
        }

        /// <summary>
        /// Synchronous counterpart of the slot part of InitializeOBM. It re-reads each slot by
        /// index and updates the existing objects in place instead of rebuilding the list, so the
        /// slot objects and their order stay the same. It changes neither AvailableMem nor
        /// MaxObmProfiles, and it skips any index that has no slot object.
        /// </summary>
        public void UpdateOnBoardMemorySlotsInfo()
        {
            RzLogger.WriteLine("JillVM UpdateOnBoardMemorySlotsInfo Called");
            var iCurrentDevice = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;

            using (OnBoardMemClient client = new OnBoardMemClient())
            {
                for (int i = 1; i <= MaxObmProfiles; ++i)
                {
                    var objJillOnBoardMemory = GetJill.JillOnBoardMemoryList.FirstOrDefault(o => o.Index == i);
                    if (objJillOnBoardMemory != null)
                    {
                        OnBoardMemSlot objOnBoardMemSlot = new OnBoardMemSlot { Index = i };
                        // GetProfile fills objOnBoardMemSlot through ref. A false result is
                        // treated as an empty slot, whatever the cause.
                        bool isGetProfileSuccess = client.GetProfile(iCurrentDevice.Handle, ref objOnBoardMemSlot);

                        if (isGetProfileSuccess == true)
                        {
                            objJillOnBoardMemory.Profile = new JillProfile() { DeviceProfile = objOnBoardMemSlot.Profile, ProfileNameLocal = objOnBoardMemSlot.Profile.Name };
                            objJillOnBoardMemory.ProfileAssigned = true;
                            objJillOnBoardMemory.SlotBelongToActiveUser = OnboardMemMD5.CompareHashes(currentUserIxtelinIDHash, objOnBoardMemSlot.IxtelinID);
                        }
                        else
                        {
                            objJillOnBoardMemory.Profile = new JillProfile() { DeviceProfile = new Profile(), ProfileNameLocal = Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                            //[HACK] Name is set to Drag_Here, which is known as the Profile Name should not be changed.
                            objJillOnBoardMemory.ProfileAssigned = false;
                            // An empty slot counts as the current user's, so the current user may
                            // drop into it.
                            objJillOnBoardMemory.SlotBelongToActiveUser = true;
                        }
                    }
                }
            }
            RzLogger.WriteLine("JillVM UpdateOnBoardMemorySlotsInfo Completed");
        }

        /// <summary>
        /// Rebuilds JillStoredMacrosList and AvailableMem in three passes: macros already on the
        /// device, a charge of 1 when slots hold profiles but no macro memory was counted, and
        /// mapped macros too large for what is left. For example, stored macros of size 20 and 15
        /// leave 65. A mapped macro of size 70 that is not yet on the device then adds an
        /// unsupported row, while one of size 60 adds nothing.
        /// </summary>
        public async Task UpdateStoredMacrosList()
        {
            RzLogger.WriteLine("JillVM UpdateStoredMacrosList called");
            // Rebuilds run one at a time: the list and the free memory are shared, so two overlapping
            // rebuilds (a selection change and the caller's own call) would subtract the macros twice
            // and add their rows twice.
            await storedMacrosListLock.WaitAsync();
            try
            {
                // A new collection replaces the old one instead of clearing it, so each rebuild
                // starts from no rows.
                GetJill.JillStoredMacrosList = new ObservableCollection<JillStoredMacros>();

                Device iSelectedDevice = UtilityFunctions.ConvertDevice(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice);
                using (MacroClient macroClient = new MacroClient())
                using (var obmClient = new OnBoardMemClient())
                {
                    // Hardcoding 100% for internal memory
                    GetJill.AvailableMem = 100;
                    // A null result skips the stored-macro pass, but the two later passes still
                    // run.
                    var objOnBoardMemoryInfo = await obmClient.GetOnBoardMacroProfileListAsync(iSelectedDevice);

                    if (objOnBoardMemoryInfo != null)
                    {
                        foreach (var obmMacro in objOnBoardMemoryInfo)
                        {
                            // A device entry whose macro is not found by Guid adds no row and uses
                            // no memory.
                            var macroSynMacro = macroClient.Get(obmMacro.Guid);

                            if (macroSynMacro != null)
                            {
                                var macroSize = obmClient.GetMacroSize(iSelectedDevice.Handle, macroSynMacro);
                                // Macros are merged by the name that the row shows, so two device entries
                                // with the same name become one row whose profile list is the union of
                                // both, while the size and subtraction below apply once per entry.
                                var existingMacro = GetJill.JillStoredMacrosList.FirstOrDefault(x => x.MacroName == macroSynMacro.Name);
                                if (existingMacro == null)
                                {
                                    existingMacro = new JillStoredMacros();
                                    GetJill.JillStoredMacrosList.Add(existingMacro);
                                }

                                existingMacro.IsSupported = true;
                                existingMacro.MacroName = macroSynMacro.Name;
                                // For a merged row, the size from the last matching entry is the
                                // one kept.
                                existingMacro.RequiredMem = macroSize;

                                // Sizes are subtracted without a floor, so AvailableMem goes
                                // negative when the sizes add up to more than 100.
                                GetJill.AvailableMem -= macroSize;

                                foreach (var profile in obmMacro.OnBoardProfiles)
                                {
                                    if (!existingMacro.ProfileNames.Contains(profile.Name))
                                    {
                                        existingMacro.ProfileNames.Add(profile.Name);
                                    }
                                }
                            }
                        }
                    }

                    // Exactly 100 means no macro memory was counted. If any slot still holds a
                    // profile, the figure becomes 99.
                    if (GetJill.AvailableMem == 100)
                    {
                        if (GetJill.JillOnBoardMemoryList.FirstOrDefault(d => d.ProfileAssigned) != null)
                        {
                            // Internal memory is already calculated. since there are profile already stored inside OBM.
                            GetJill.AvailableMem -= 1;
                        }
                    }

                    using (var mappingClient = new MappingClient())
                    {
                        //Lets check all the macros assigned in the mappings. if there are macros that is too big and cannot fit into OBM, since it is not stored, we need to notify.
                        var mappings = mappingClient.GetByDeviceHandle(iSelectedDevice.Handle);
                        // Without mappings, no unsupported rows are added.
                        if (mappings != null)
                        {
                            foreach (var mapping in mappings.MappingList)
                            {
                                // Only macro-group mappings are checked; every other mapping group
                                // is skipped.
                                if (mapping.MappingGroup != Contract.MappingsLib.MappingGroup.MacroGroup) continue;

                                // A macro already on the device was counted in the first pass, so
                                // it is not checked again here.
                                if (obmClient.HasMacro(iSelectedDevice.Handle, mapping.MacroGroup.Id))
                                {
                                    // this macro is has an existing macro in the OBM. there is no need to store.
                                    continue;
                                }

                                // retrieving the marcro from the MacroServices
                                var macro = macroClient.Get(mapping.MacroGroup.Id);
                                // Missing or invalid macros are skipped without adding a row.
                                if (macro != null && macro.IsValid())
                                {
                                    var macroSize = obmClient.GetMacroSize(iSelectedDevice.Handle, macro);
                                    // The comparison is strict, so a macro exactly the size of the
                                    // remaining memory counts as fitting and gets no row.
                                    // Unsupported rows do not reduce AvailableMem.
                                    if (macroSize > GetJill.AvailableMem)
                                    {
                                        var macroNotStored = new JillStoredMacros()
                                        {
                                            IsSupported = false,
                                            MacroName = macro.Name,
                                            RequiredMem = macroSize
                                        };

                                        GetJill.JillStoredMacrosList.Add(macroNotStored);
                                    }
                                }
                            }
                        }
                    }
                }
                RzLogger.WriteLine("JillVM UpdateStoredMacrosList Completed");
            }
            finally
            {
                // Released in finally, so an exception during a rebuild does not block every later
                // call.
                storedMacrosListLock.Release();
            }
        }

        /// <summary>
        /// Tests the 8 bit of an AddProfile result on its own. That means it can raise the popup
        /// even when the add succeeded: iResults = 8 passes the success test in Drop and also shows
        /// this message. No other bit shows anything here.
        /// </summary>
        public void ShowErrorMessage(int iResults, Profile profile)
        {
            if ((iResults & 8) != 0)
            {
                objJill.ShowPopup = true;
                objJill.PopupText = profile.Name + " contains macros that are not stored on-board due to insufficient memory.";
            }
        }

        /// <summary>
        /// Runs as the pointer moves over a target. Every slot highlight is cleared first, and then
        /// only the slot under the pointer is highlighted, and only if DropItemValidation accepts
        /// the drop. Any exception is logged and not rethrown.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            try
            {
                //To avoid Highlighting the Drag and Drop Of on-board memory
                if (dropInfo.Data is JillProfile)
                {
                    (dropInfo.Data as JillProfile).IsDragged = true;
                }

                //To remove Border of any item when Drag operations On-Going
                foreach (JillOnBoardMemory slot in GetJill.JillOnBoardMemoryList)
                {
                    slot.DropDownZone = false;
                }

                if (DropItemValidation(dropInfo) == true)
                {
                    // Effects is set only on this branch.
                    dropInfo.Effects = DragDropEffects.Move;
                    (dropInfo.TargetItem as JillOnBoardMemory).DropDownZone = true;
                }
                else
                {
                    //To avoid Highlighting the Drag and Drop Of on-board memory
                    if (dropInfo.Data is JillProfile)
                    {
                        (dropInfo.Data as JillProfile).IsDragged = false;
                    }
                }
            }
            catch (Exception ex)
            {
                RzLogger.WriteLine("JillVM DragOver Exception Occured: Message= " + ex.Message);
            }
        }

        /// <summary>
        /// Accepts two kinds of drop. A list profile may go into any slot that belongs to the
        /// current user, is enabled and is not waiting for delete confirmation; whether the slot is
        /// occupied is not checked here, because Drop handles occupied targets. A slot may go into
        /// another such slot only if the source holds a profile, belongs to the user, is enabled
        /// and is not the same object as the target. Anything else, including null Data or a null
        /// target, is rejected.
        /// </summary>
        public bool DropItemValidation(IDropInfo dropInfo)
        {
            //1. From Profile List to On-Board Memory Slot - if( Slot.Assigned == false)
            if (dropInfo.Data is JillProfile && dropInfo.TargetItem is JillOnBoardMemory && (dropInfo.TargetItem as JillOnBoardMemory).SlotBelongToActiveUser == true && (dropInfo.TargetItem as JillOnBoardMemory).IsEnabled == true && (dropInfo.TargetItem as JillOnBoardMemory).DeletePressed == false)
            {
                return true;
            }
            //2. From On-Board Memory Slot To On-Board Memory Slot - if (Slot.Assigned == false || if (Slot.Assigned == true)
            else if (dropInfo.Data is JillOnBoardMemory && dropInfo.TargetItem is JillOnBoardMemory && (dropInfo.Data as JillOnBoardMemory).ProfileAssigned == true && dropInfo.Data != dropInfo.TargetItem && (dropInfo.Data as JillOnBoardMemory).SlotBelongToActiveUser == true && (dropInfo.TargetItem as JillOnBoardMemory).SlotBelongToActiveUser == true && (dropInfo.Data as JillOnBoardMemory).IsEnabled == true && (dropInfo.TargetItem as JillOnBoardMemory).IsEnabled == true && (dropInfo.TargetItem as JillOnBoardMemory).DeletePressed == false)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles a completed drag. The IsDragged flag of every profile is reset first, even for
        /// rejected drops; this works through the sorted copy from GetProfileList because it holds
        /// the same profile objects. An occupied target holds the drop for confirmation, and an
        /// empty target is written straight to the device.
        /// </summary>
        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            foreach (JillProfile profile in GetProfileList)
            {
                profile.IsDragged = false;
            }


            if (DropItemValidation(dropInfo) == false)
            {
                return;
            }
            // The target slot is looked up again by Index in JillOnBoardMemoryList, and that
            // object is the one updated below.
            var objJillOnBoardMemory = GetJill.JillOnBoardMemoryList.FirstOrDefault(d => d.Index == (dropInfo.TargetItem as JillOnBoardMemory).Index);
            objJillOnBoardMemory.DropDownZone = false;
            //To Overwrite Any Profiles if the Target placement has already a profile
            if (objJillOnBoardMemory.ProfileAssigned == true)
            {
                //Save the values Temporarily
                this.dropInfo = dropInfo;
                //Show the Overwrite Control
                objJillOnBoardMemory.Dropped = true;
                // Dragging stays off until Overwrite or CancelOverwrite runs, so only one drop can
                // wait for confirmation at a time.
                IsDraggingEnabled = false;
                // Returning here skips UpdateBindings; Overwrite sets it once the prompt is
                // answered.
                return;
            }

            

            // Shown before the synchronous device calls below; this method never hides it.
            if (jillMainControl != null)
            {
                CheckBox busyAnimation = (CheckBox)jillMainControl.FindName("customizeTabBusyAnimation");

                if (busyAnimation != null)
                {
                    busyAnimation.Visibility = Visibility.Visible;
                }
            }

            //From Profile List To On-Board Memory Slot
            if (dropInfo.Data is JillProfile)
            {
                DeviceInfo currentDevice = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
                using (OnBoardMemClient client = new OnBoardMemClient())
                {
                    var objJillProfile = dropInfo.Data as JillProfile;
                        
                    OnBoardMemSlot objOnBoardMemSlot = new OnBoardMemSlot() { Profile = objJillProfile.DeviceProfile, Index = objJillOnBoardMemory.Index };
                    // The add counts as a success only when both the 1 and 2 bits are clear, so 0
                    // and 8 succeed while 1, 2 or 3 fail. The slot object changes only on success.
                    int iResults = client.AddProfile(currentDevice.Handle, objOnBoardMemSlot);
                    int iSuccessResult = iResults & 1;
                    int iFailedResult = iResults & 2;

                    //if result is Success
                    if (iSuccessResult == 0 && iFailedResult == 0)
                    {
                        objJillOnBoardMemory.Profile = objJillProfile;
                        objJillOnBoardMemory.ProfileAssigned = true;

                        // IsEnabled is turned off after a successful write, which keeps this slot
                        // out of DropItemValidation until IsEnabled is set true again.
                        objJillOnBoardMemory.IsEnabled = false;

                        // update the current Mem Icon color based on the current profile.
                        if (objJillProfile.DeviceProfile.ProfileId == GetJill.SelectedProfile.DeviceProfile.ProfileId)
                        {
                            // The colour index is the 1-based slot index, because the selected
                            // profile now sits in this slot.
                            SetMemoryIconColor(objOnBoardMemSlot.Index);
                        }

                        // Records the new occupant's id in the shared processing list, as the
                        // other successful device writes in this class do.
                        UtilityFunctions.OBMProcessingProfilesIds.Add(objJillOnBoardMemory.Profile.DeviceProfile.ProfileId);

                        // Not awaited, so the rebuild continues after Drop returns.
                        UpdateStoredMacrosList();
                    }

                    // Called whether or not the add succeeded, because the 8 bit is independent of
                    // the success bits.
                    ShowErrorMessage(iResults, objOnBoardMemSlot.Profile);
                }
            }
            //From On-Board Memory Slot To On-Board Memory Slot
            else if (dropInfo.Data is JillOnBoardMemory)
            {
                DeviceInfo currentDevice = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
                using (OnBoardMemClient client = new OnBoardMemClient())
                {
                    // The source slot is resolved by Index from the model list, the same way as
                    // the target.
                    var objJillDropOnBoardMemory = GetJill.JillOnBoardMemoryList.FirstOrDefault(d => d.Index == (dropInfo.Data as JillOnBoardMemory).Index);

                        OnBoardMemSlot objOnBoardMemSlot = new OnBoardMemSlot() { Profile = objJillDropOnBoardMemory.Profile.DeviceProfile, Index = objJillOnBoardMemory.Index };
                    // Order matters: the profile is written into the target first, and the source
                    // is deleted only after that write succeeds. A failed write therefore leaves
                    // the source slot as it was.
                    int iResults = client.AddProfile(currentDevice.Handle, objOnBoardMemSlot);
                    int iSuccessResult = iResults & 1;
                    int iFailedResult = iResults & 2;

                    //if result is Success
                    if (iSuccessResult == 0 && iFailedResult == 0)
                    {
                        objJillOnBoardMemory.Profile = objJillDropOnBoardMemory.Profile;
                        objJillOnBoardMemory.ProfileAssigned = true;

                        objJillOnBoardMemory.IsEnabled = false;

                        // update the current Mem Icon color based on the current profile.
                        if (objJillDropOnBoardMemory.Profile.DeviceProfile.ProfileId == GetJill.SelectedProfile.DeviceProfile.ProfileId)
                        {
                            SetMemoryIconColor(objOnBoardMemSlot.Index);
                        }

                        UtilityFunctions.OBMProcessingProfilesIds.Add(objJillOnBoardMemory.Profile.DeviceProfile.ProfileId);

                        // If this delete fails, the profile stays on both slots on the device, and
                        // the source slot object keeps showing it.
                        if (client.DeleteProfile(currentDevice.Handle, objJillDropOnBoardMemory.Index))
                        {
                            // No DeviceProfile is assigned to this placeholder, whereas
                            // InitializeOBM's placeholder gets a new Profile.
                            objJillDropOnBoardMemory.Profile = new JillProfile() { ProfileNameLocal = Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                            //[HACK] Name is set to Drag_Here, which is known as the Profile Name should not be changed.
                            objJillDropOnBoardMemory.ProfileAssigned = false;
                        }

                        UpdateStoredMacrosList();
                    }

                    ShowErrorMessage(iResults, objOnBoardMemSlot.Profile);
                }
            }
            // Set for both branches once the write has run, whatever its outcome.
            UpdateBindings = true;
        }

        /// <summary>
        /// Deletes the profile in the slot passed as the command parameter and resets that slot to
        /// the placeholder. The delete-confirmation flag is cleared and bindings are refreshed
        /// whether or not the delete worked.
        /// </summary>
        void DeleteOnBoardProfile(object obj)
        {
            RzLogger.WriteLine("JillVM DeleteOnBoardProfile Called");
            if (jillMainControl != null)
            {
                CheckBox busyAnimation = (CheckBox)jillMainControl.FindName("customizeTabBusyAnimation");

                if (busyAnimation != null)
                {
                    busyAnimation.Visibility = Visibility.Visible;
                }
            }

            // The parameter must be a JillOnBoardMemory; the matching slot is looked up by its
            // Index in the model list.
            var objJillOnBoardMemory = GetJill.JillOnBoardMemoryList.FirstOrDefault(d => d.Index == (obj as JillOnBoardMemory).Index);
            DeviceInfo currentDevice = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;

            using (OnBoardMemClient client = new OnBoardMemClient())
            {
                if (client.DeleteProfile(currentDevice.Handle, objJillOnBoardMemory.Index))
                {
                    // The icon is recoloured after the delete, so SetMemoryIconColor(profile) asks
                    // the device where the profile is now. If no other slot holds it, GetSlotIndex
                    // returns 0 and the icon takes the solidBatteryFill resource; if another slot
                    // still holds it, that slot's colour is used.
                    if (objJillOnBoardMemory.Profile.DeviceProfile.ProfileId == GetJill.SelectedProfile.DeviceProfile.ProfileId)
                    {
                        SetMemoryIconColor(objJillOnBoardMemory.Profile.DeviceProfile);
                    }

                    // The id is recorded before the next line replaces the slot's Profile with the
                    // placeholder, which would drop the reference to it.
                    UtilityFunctions.OBMProcessingProfilesIds.Add(objJillOnBoardMemory.Profile.DeviceProfile.ProfileId);

                    objJillOnBoardMemory.Profile = new JillProfile() { ProfileNameLocal = Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                    //[HACK] Name is set to Drag_Here, which is known as the Profile Name should not be changed.
                    objJillOnBoardMemory.ProfileAssigned = false;

                    UpdateStoredMacrosList();
                }
                objJillOnBoardMemory.DeletePressed = false;
                UpdateBindings = true;
            }
            RzLogger.WriteLine("JillVM DeleteOnBoardProfile Completed");
        }

        /// <summary>
        /// Colours the icon from a 1-based slot index, so index 1 uses onBoardMemSlotColors[0].
        /// Unlike the Profile overload, it does not go through the dispatcher and has no 0 case, so
        /// the index must be 1 or more.
        /// </summary>
        private void SetMemoryIconColor(int index)
        {
            if (memoryIcon != null)
            {
                memoryIcon.Fill = new SolidColorBrush((System.Windows.Media.Color)(ColorConverter.ConvertFromString(UtilityFunctions.onBoardMemSlotColors[index - 1])));
            }
        }

        /// <summary>
        /// Looks the profile up on the device through GetSlotIndex and sets the icon on the UI
        /// thread. A result of -1 (no memory info) leaves the icon alone, 0 (the profile is on no
        /// slot) uses the solidBatteryFill resource, and a slot number n uses colour n - 1. For
        /// example, a profile stored in slot 3 gets onBoardMemSlotColors[2].
        /// </summary>
        public void SetMemoryIconColor(Contract.Common.Profile profile)
        {
            int index = GetSlotIndex(profile);

            if (index != -1 && memoryIcon != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (index == 0)
                    {
                        // TryFindResource returns null when the key is not found, and the as-cast
                        // keeps that null, so the icon would then have no fill.
                        memoryIcon.Fill = Application.Current.TryFindResource("solidBatteryFill") as Brush;
                    }
                    else
                    {
                        memoryIcon.Fill = new SolidColorBrush((System.Windows.Media.Color)(ColorConverter.ConvertFromString(UtilityFunctions.onBoardMemSlotColors[index - 1])));
                    }
                });
            }
        }

        /// <summary>
        /// Queries the device synchronously on every call. It returns the index of the first slot
        /// whose profile id matches, 0 when memory info exists but no slot matches, and -1 when the
        /// client returns no info.
        /// </summary>
        private int GetSlotIndex(Profile profile)
        {
            using (OnBoardMemClient client = new OnBoardMemClient())
            {
                OnBoardMem objOnBoardMemoryInfo = client.GetByDeviceHandle(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Handle);

                if (objOnBoardMemoryInfo != null)
                {
                    foreach (OnBoardMemSlot iSlot in objOnBoardMemoryInfo.OnBoardMemSlots)
                    {
                        if (iSlot.Profile.ProfileId == profile.ProfileId)
                        {
                            // slot is already included
                            return iSlot.Index;
                        }
                    }
                    // return 0 because the slot is not included(meaning current profile is not save on OBM)
                    return 0;
                }
            }

            return -1;
        }

        /// <summary>
        /// Completes a drop held by Drop after the user confirms. The target is emptied on the
        /// device first and its old profile kept in destinationProfile, then the dragged profile is
        /// written in. If that delete fails, ProfileAssigned stays true and the add is skipped, but
        /// the macros are still refreshed and the prompt is still hidden. The method does nothing
        /// when no drop is pending.
        /// </summary>
        void Overwrite(object obj)
        {
            if (dropInfo != null)
            {
                if (jillMainControl != null)
                {
                    CheckBox busyAnimation = (CheckBox)jillMainControl.FindName("customizeTabBusyAnimation");

                    if (busyAnimation != null)
                    {
                        busyAnimation.Visibility = Visibility.Visible;
                    }
                }

                // Dragging is turned back on before any device call is made.
                IsDraggingEnabled = true;

                //If From Profile List To On-Board Memory Slot
                if (dropInfo.Data is JillProfile)
                {
                    var objJillOnBoardMemory = GetJill.JillOnBoardMemoryList.FirstOrDefault(d => d.Index == (dropInfo.TargetItem as JillOnBoardMemory).Index);

                    DeviceInfo currentDevice = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
                    using (OnBoardMemClient client = new OnBoardMemClient())
                    {
                        // Stays null when the target was empty or its delete failed. The colour
                        // cases below treat null as meaning no profile was replaced.
                        Profile destinationProfile = null;

                        // Drop holds only drops onto occupied targets, so this is normally true.
                        if (objJillOnBoardMemory.ProfileAssigned == true)
                        {
                            if (client.DeleteProfile(currentDevice.Handle, objJillOnBoardMemory.Index))
                            {
                                destinationProfile = objJillOnBoardMemory.Profile.DeviceProfile;
                                objJillOnBoardMemory.Profile = new JillProfile() { ProfileNameLocal = Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                                //[HACK] Name is set to Drag_Here, which is known as the Profile Name should not be changed.
                                objJillOnBoardMemory.ProfileAssigned = false;
                            }
                        }

                        // False here means the target was empty or its delete has just succeeded.
                        if (objJillOnBoardMemory.ProfileAssigned == false)
                        {
                            var objJillProfile = dropInfo.Data as JillProfile;

                                OnBoardMemSlot objOnBoardMemSlot = new OnBoardMemSlot() { Profile = objJillProfile.DeviceProfile, Index = objJillOnBoardMemory.Index };
                            int iResults = client.AddProfile(currentDevice.Handle, objOnBoardMemSlot);
                            int iSuccessResult = iResults & 1;
                            int iFailedResult = iResults & 2;

                            //if result is Success
                            if (iSuccessResult == 0 && iFailedResult == 0)
                            {
                                objJillOnBoardMemory.Profile = objJillProfile;
                                objJillOnBoardMemory.ProfileAssigned = true;
                                // After the slot is marked, four cases choose the icon colour, in
                                // order. If the same profile is dropped back in and is not
                                // selected, nothing changes. If it is the same profile and it is
                                // selected, this slot's colour is used. If the dropped profile is
                                // selected, this slot's colour is used. If the replaced profile is
                                // selected, the device is asked where it is now, which gives 0 and
                                // the battery fill when no other slot holds it. When no case
                                // matches, the icon is left alone.
                                objJillOnBoardMemory.IsEnabled = false;

                                // if the profile the destination slot replaced is equal to the current 
                                // profile selected on the profile list, we need to update it's color.
                                if (destinationProfile != null &&
                                    destinationProfile.ProfileId == objJillProfile.DeviceProfile.ProfileId &&
                                    destinationProfile.ProfileId != GetJill.SelectedProfile.DeviceProfile.ProfileId)
                                {
                                    // do nothing since the current slot profile is same as the current selected profile BUT different to the destination slot
                                }
                                else if (destinationProfile != null && destinationProfile.ProfileId == objJillProfile.DeviceProfile.ProfileId &&
                                        objJillProfile.DeviceProfile.ProfileId == GetJill.SelectedProfile.DeviceProfile.ProfileId)
                                {
                                    // current selected is the same as the destination item
                                    SetMemoryIconColor(objOnBoardMemSlot.Index);
                                }
                                else if (objJillProfile.DeviceProfile.ProfileId == GetJill.SelectedProfile.DeviceProfile.ProfileId)
                                {
                                    // do stuff if current selected is the replacing slot profile
                                    SetMemoryIconColor(objOnBoardMemSlot.Index);
                                }
                                else if (destinationProfile != null && destinationProfile.ProfileId == GetJill.SelectedProfile.DeviceProfile.ProfileId)
                                {
                                    // do stuff if current selected is the destination/source slot profile
                                    SetMemoryIconColor(destinationProfile);
                                }

                                // Recorded after the slot takes the dragged profile, so the id
                                // added is the new occupant's.
                                UtilityFunctions.OBMProcessingProfilesIds.Add(objJillOnBoardMemory.Profile.DeviceProfile.ProfileId);
                            }

                            // Runs for failed adds too, because the 8 bit can come with a success.
                            ShowErrorMessage(iResults, objOnBoardMemSlot.Profile);
                        }

                        // Not awaited. It runs for every confirmed overwrite, including one whose
                        // delete or add failed.
                        UpdateStoredMacrosList();
                    }
                    // The prompt on the target is hidden whatever happened above.
                    objJillOnBoardMemory.Dropped = false;
                }

                //From On-Board Memory Slot To On-Board Memory Slot
                else if (dropInfo.Data is JillOnBoardMemory)
                {
                    var objJillOnBoardMemory = GetJill.JillOnBoardMemoryList.FirstOrDefault(d => d.Index == (dropInfo.TargetItem as JillOnBoardMemory).Index);
                    DeviceInfo currentDevice = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
                    using (OnBoardMemClient client = new OnBoardMemClient())
                    {
                        Profile destinationProfile = null;

                        if (objJillOnBoardMemory.ProfileAssigned == true)
                        {
                            if (client.DeleteProfile(currentDevice.Handle, objJillOnBoardMemory.Index))
                            {
                                destinationProfile = objJillOnBoardMemory.Profile.DeviceProfile;
                                objJillOnBoardMemory.Profile = new JillProfile() { ProfileNameLocal = Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                                //[HACK] Name is set to Drag_Here, which is known as the Profile Name should not be changed.
                                objJillOnBoardMemory.ProfileAssigned = false;
                            }
                        }

                        if (objJillOnBoardMemory.ProfileAssigned == false)
                        {
                            // The source slot is looked up by Index. It is deleted only after the
                            // add into the target succeeds, the same order as in Drop.
                            var objJillDropOnBoardMemory = GetJill.JillOnBoardMemoryList.FirstOrDefault(d => d.Index == (dropInfo.Data as JillOnBoardMemory).Index);

                            OnBoardMemSlot objOnBoardMemSlot = new OnBoardMemSlot() { Profile = objJillDropOnBoardMemory.Profile.DeviceProfile, Index = objJillOnBoardMemory.Index };
                            int iResults = client.AddProfile(currentDevice.Handle, objOnBoardMemSlot);
                            int iSuccessResult = iResults & 1;
                            int iFailedResult = iResults & 2;

                            //if result is Success
                            if (iSuccessResult == 0 && iFailedResult == 0)
                            {
                                objJillOnBoardMemory.Profile = objJillDropOnBoardMemory.Profile;
                                objJillOnBoardMemory.ProfileAssigned = true;
                                // The same four colour cases as in the list branch follow, with
                                // the source slot's profile as the dropped one.
                                objJillOnBoardMemory.IsEnabled = false;

                                if (destinationProfile != null && destinationProfile.ProfileId == objJillDropOnBoardMemory.Profile.DeviceProfile.ProfileId &&
                                    destinationProfile.ProfileId != GetJill.SelectedProfile.DeviceProfile.ProfileId)
                                {
                                    // do nothing since the current slot profile is same as the current selected profile BUT different to the destination slot
                                }
                                else if (destinationProfile != null && destinationProfile.ProfileId == objJillDropOnBoardMemory.Profile.DeviceProfile.ProfileId &&
                                        objJillDropOnBoardMemory.Profile.DeviceProfile.ProfileId == GetJill.SelectedProfile.DeviceProfile.ProfileId)
                                {
                                    // current selected is the same as the destination item
                                    SetMemoryIconColor(objOnBoardMemSlot.Index);
                                }
                                else if (objJillDropOnBoardMemory.Profile.DeviceProfile.ProfileId == GetJill.SelectedProfile.DeviceProfile.ProfileId)
                                {
                                    // do stuff if current selected is the replacing slot profile
                                    SetMemoryIconColor(objOnBoardMemSlot.Index);
                                }
                                else if (destinationProfile != null && destinationProfile.ProfileId == GetJill.SelectedProfile.DeviceProfile.ProfileId)
                                {
                                    // do stuff if current selected is the destination/source slot profile
                                    SetMemoryIconColor(destinationProfile);
                                }

                                // Recorded before the source delete, using the target slot's new
                                // profile.
                                UtilityFunctions.OBMProcessingProfilesIds.Add(objJillOnBoardMemory.Profile.DeviceProfile.ProfileId);

                                if (client.DeleteProfile(currentDevice.Handle, objJillDropOnBoardMemory.Index))
                                {
                                    objJillDropOnBoardMemory.Profile = new JillProfile() { ProfileNameLocal = Dragheretext, DragProfileLanguageKey = "Drag_Here" };
                                    //[HACK] Name is set to Drag_Here, which is known as the Profile Name should not be changed.
                                    objJillDropOnBoardMemory.ProfileAssigned = false;
                                }
                            }

                            ShowErrorMessage(iResults, objOnBoardMemSlot.Profile);
                        }

                        // Dropped is reset inside the using block here, but on every path, as in
                        // the list branch.
                        UpdateStoredMacrosList();
                        objJillOnBoardMemory.Dropped = false;
                    }
                }

                // Overwrite has no dropInfo parameter, so this clears the field and ends the
                // pending state. Drop writes this.dropInfo because its parameter has the same
                // name.
                dropInfo = null;
                UpdateBindings = true;
            }
        }

        /// <summary>
        /// Creates a profile for the current device on a background task. The busy animation and
        /// the list insert and selection go through Dispatcher.Invoke. The final re-sort assigns
        /// GetProfileList from the background thread.
        /// </summary>
        void AddProfile(object obj)
        {
            Task.Factory.StartNew(() =>
            {
                RzLogger.WriteLine("JillVM AddProfile Started");
                if (jillMainControl != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CheckBox busyAnimation = (CheckBox)jillMainControl.FindName("customizeTabBusyAnimation");
                        if (busyAnimation != null)
                        {
                            busyAnimation.Visibility = Visibility.Visible;
                        }
                    });
                }

                Device devDevice = UtilityFunctions.ConvertDevice(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice);


                using (ProfileControllerClient client = new ProfileControllerClient())
                {
                    // A profile with an empty Name skips everything inside this block, but the
                    // list is still re-sorted afterwards.
                    Profile profProfile = client.Add(devDevice);

                    if (profProfile.Name != "")
                    {
                        IsProfileAdded = true;

                        UtilityFunctions.OBMProcessingProfilesIds.Add(profProfile.ProfileId);

                        JillProfile spProfile = new JillProfile() { DeviceProfile = profProfile, ProfileNameLocal = profProfile.Name };
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            objJill.GetProfileList.Add(spProfile);
                            // IsCallFromUI is false only while this selection is made, and is set
                            // back to true right after. The selection change already starts a
                            // macro rebuild, and the explicit call below starts another that waits
                            // on the lock.
                            objJill.IsCallFromUI = false;
                            SelectedProfile = spProfile;
                            objJill.IsCallFromUI = true;
                        });

                        UpdateStoredMacrosList();
                    }
                }
                // Replaces the model's collection with a new instance sorted by ProfileNameLocal.
                // With a non-empty list, the getter already returns a sorted copy, which is sorted
                // again here.
                GetProfileList = new ObservableCollection<JillProfile>(GetProfileList.OrderBy(o => o.ProfileNameLocal));
                RzLogger.WriteLine("JillVM AddProfile Completed");
            });
        }

        /// <summary>
        /// Deletes the selected profile on a background task. It then selects the profile the
        /// service reports as active, re-reads the slots from the device, refreshes the macros and
        /// re-sorts the list.
        /// </summary>
        void DeleteProfile(object obj)
        {
            Task.Factory.StartNew(() =>
            {
                RzLogger.WriteLine("JillVM DeleteProfile Started");
                if (jillMainControl != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CheckBox busyAnimation = (CheckBox)jillMainControl.FindName("customizeTabBusyAnimation");

                        if (busyAnimation != null)
                        {
                            busyAnimation.Visibility = Visibility.Visible;
                        }
                    });
                }

                using (ProfileControllerClient client = new ProfileControllerClient())
                {
                    // Captured once, so the removal below targets this object even if the
                    // selection changes in the meantime.
                    JillProfile spToBeDeleted = SelectedProfile;
                    if (client.Delete(spToBeDeleted.DeviceProfile))
                    {
                        DeviceInfo diCurrentDevice = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;
                        Profile prActiveProfile = client.GetActiveProfileByDeviceHandle(diCurrentDevice.Handle);

                        // IsCallFromRemoveProfile is set only around the removal. The flag is set
                        // on the background thread, while the removal itself runs on the
                        // dispatcher.
                        objJill.IsCallFromRemoveProfile = true;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            objJill.GetProfileList.Remove(spToBeDeleted);
                        });
                        objJill.IsCallFromRemoveProfile = false;

                        // If the active profile has an empty Name, or its id is not in the list,
                        // the selection is left unchanged.
                        if (prActiveProfile.Name != "")
                        {
                            var activeProfile = objJill.GetProfileList.FirstOrDefault(p => p.DeviceProfile.ProfileId == prActiveProfile.ProfileId);
                            if (activeProfile != null)
                            {
                                objJill.IsCallFromUI = false;
                                SelectedProfile = activeProfile;
                                objJill.IsCallFromUI = true;
                            }
                        }

                        // Runs synchronously on this background thread and updates the slot
                        // objects in place.
                        UpdateOnBoardMemorySlotsInfo();

                        UpdateStoredMacrosList();

                        GetProfileList = new ObservableCollection<JillProfile>(GetProfileList.OrderBy(o => o.ProfileNameLocal));
                    }
                }
                RzLogger.WriteLine("JillVM DeleteProfile Completed");
            });
        }
        /// <summary>
        /// Renames the selected profile to the trimmed text passed as the parameter, which must be
        /// a string. Blank text and a name that matches another profile return at once without
        /// re-sorting. While IsEscapeKey is set, the rename is skipped but the list is still
        /// re-sorted.
        /// </summary>
        void EditProfile(object obj)
        {
            RzLogger.WriteLine("JillVM EditProfile Started");
            String ProfileName = (obj as String).Trim();
            // To Avoid Profile with No Name
            if (ProfileName == "")
            {
                IsEscapeKey = false;
                return;
            }

            if (!IsEscapeKey)
            {
                // String.Equals is ordinal and case-sensitive, so "Game" to "game" passes, while
                // keeping the exact current name is rejected because it matches the profile
                // itself.
                if (GetProfileList.Where(p => p.DeviceProfile.Name.Equals(ProfileName)).Count() > 0)
                {
                    IsEscapeKey = false;
                    return;
                }
                
                if (jillMainControl != null)
                {
                    CheckBox busyAnimation = (CheckBox)jillMainControl.FindName("customizeTabBusyAnimation");
                    if (busyAnimation != null)
                    {
                        // The busy animation is shown only when some slot holds the selected
                        // profile.
                        if (GetJill.JillOnBoardMemoryList.FirstOrDefault(o => o.Profile.DeviceProfile.ProfileId == SelectedProfile.DeviceProfile.ProfileId) != null)
                        {
                            busyAnimation.Visibility = Visibility.Visible;
                        }
                    }
                }

                var objJillProfile = SelectedProfile;

                using (ProfileControllerClient client = new ProfileControllerClient())
                {
                    // Both names are set before Rename is called and are not restored if Rename
                    // returns false.
                    objJillProfile.DeviceProfile.Name = ProfileName;
                    objJillProfile.ProfileNameLocal = ProfileName;
                    if (client.Rename(objJillProfile.DeviceProfile))
                    {
                        // The id is recorded only for a profile that sits in a slot.
                        if (GetJill.JillOnBoardMemoryList.FirstOrDefault(o => o.Profile.DeviceProfile.ProfileId == SelectedProfile.DeviceProfile.ProfileId) != null)
                        {
                            UtilityFunctions.OBMProcessingProfilesIds.Add(objJillProfile.DeviceProfile.ProfileId);
                        }

                        for (int i = 0; i < GetProfileList.Count; i++)
                        {
                            if (objJillProfile.DeviceProfile.ProfileId == GetProfileList[i].DeviceProfile.ProfileId)
                            {
                                GetProfileList[i] = objJillProfile;
                                break;
                            }
                        }

                        UpdateStoredMacrosList();
                    }
                }
            }
            // Also reached when IsEscapeKey is set, so cancelling an edit still re-sorts the list.
            GetProfileList = new ObservableCollection<JillProfile>(GetProfileList.OrderBy(o => o.ProfileNameLocal));
            IsEscapeKey = false;
            RzLogger.WriteLine("JillVM EditProfile Completed");
        }

        /// <summary>
        /// Duplicates the selected profile on a background task, then adds and selects the copy,
        /// refreshes the macros and re-sorts the list. The finally block hides the busy animation
        /// on every exit, including the early return when there is no DeviceProfile.
        /// </summary>
        void DuplicateProfile(object obj)
        {
            Task.Factory.StartNew( () =>
            {
                RzLogger.WriteLine("JillVM DuplicateProfile Started");
                // Declared outside the dispatcher call so the finally block can hide the same
                // element that was shown.
                CheckBox busyAnimation = null;
                try
                {
                    if (jillMainControl != null)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            busyAnimation = (CheckBox)jillMainControl.FindName("customizeTabBusyAnimation");
                            if (busyAnimation != null)
                            {
                                busyAnimation.Visibility = Visibility.Visible;
                            }
                        });
                    }


                    Profile profileToDuplicate = SelectedProfile.DeviceProfile;
                    if (profileToDuplicate == null)
                    {
                        return;
                    }

                    using (ProfileControllerClient client = new ProfileControllerClient())
                    {
                        // Unlike AddProfile, the returned profile is not checked for an empty
                        // name, and its id is not added to OBMProcessingProfilesIds.
                        Contract.Common.Profile profProfile = client.Duplicate(profileToDuplicate);

                        JillProfile spProfile = new JillProfile() { DeviceProfile = profProfile, ProfileNameLocal = profProfile.Name };
                        
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            objJill.GetProfileList.Add(spProfile);
                            objJill.IsCallFromUI = false;
                            SelectedProfile = spProfile;
                            objJill.IsCallFromUI = true;
                        });

                        // The selection just made has already started a rebuild through the
                        // setter; this second call waits on the lock until that one finishes.
                        UpdateStoredMacrosList();

                        GetProfileList = new ObservableCollection<JillProfile>(GetProfileList.OrderBy(o => o.ProfileNameLocal));
                    }
                }
                finally
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (busyAnimation != null)
                        {
                            busyAnimation.Visibility = Visibility.Hidden;
                        }
                    });
                }

                RzLogger.WriteLine("JillVM DuplicateProfile Completed");
            });
        }
    }
}
