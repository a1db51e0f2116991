namespace core.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.0.1.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        private static readonly string[] FastSaveProperties = new string[] {
            global::core.pelmeTia.MiscExtensionMethods.GetPropertyName<Settings, global::System.Guid>(Default, s => s.DeviceId),
            global::core.pelmeTia.MiscExtensionMethods.GetPropertyName<Settings, long>(Default, s => s.LastKnownCustomerId)
        };

        private static readonly global::System.Lazy<global::core.talleVia.thread.DelayedAction> DelayedSaveAction =
            new global::System.Lazy<global::core.talleVia.thread.DelayedAction>(() => new global::core.talleVia.thread.DelayedAction());

        static Settings() {
            if (Default.UpgradeRequired) {
                Default.Upgrade();
                Default.UpgradeRequired = false;
                Default.Save();
            }
            Default.PropertyChanged += Default_PropertyChanged;
        }

        private static void Default_PropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e) {
            var settings = sender as global::System.Configuration.ApplicationSettingsBase;
            if (settings == null) {
                return;
            }
            var delay = global::System.Linq.Enumerable.Contains(FastSaveProperties, e.PropertyName) ? 0 : 5000;
            DelayedSaveAction.Value.Touch(settings.Save, delay);
        }

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool isQAMode {
            get {
                return ((bool)(this["isQAMode"]));
            }
            set {
                this["isQAMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid DeviceId {
            get {
                return ((global::System.Guid)(this["DeviceId"]));
            }
            set {
                this["DeviceId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SyncSplitWindowTextEngine {
            get {
                return ((bool)(this["SyncSplitWindowTextEngine"]));
            }
            set {
                this["SyncSplitWindowTextEngine"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IncludeVerseReferenceInCopy {
            get {
                return ((bool)(this["IncludeVerseReferenceInCopy"]));
            }
            set {
                this["IncludeVerseReferenceInCopy"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IncludeTitleInCopy {
            get {
                return ((bool)(this["IncludeTitleInCopy"]));
            }
            set {
                this["IncludeTitleInCopy"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool VerseReferenceInCopyAtBeginning {
            get {
                return ((bool)(this["VerseReferenceInCopyAtBeginning"]));
            }
            set {
                this["VerseReferenceInCopyAtBeginning"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TitleInCopyAtBeginning {
            get {
                return ((bool)(this["TitleInCopyAtBeginning"]));
            }
            set {
                this["TitleInCopyAtBeginning"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool VerseReferenceInCopyOnItsOwnLine {
            get {
                return ((bool)(this["VerseReferenceInCopyOnItsOwnLine"]));
            }
            set {
                this["VerseReferenceInCopyOnItsOwnLine"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TitleInCopyOnItsOwnLine {
            get {
                return ((bool)(this["TitleInCopyOnItsOwnLine"]));
            }
            set {
                this["TitleInCopyOnItsOwnLine"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int MainWindowMargin {
            get {
                return ((int)(this["MainWindowMargin"]));
            }
            set {
                this["MainWindowMargin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int SplitWindowMargin {
            get {
                return ((int)(this["SplitWindowMargin"]));
            }
            set {
                this["SplitWindowMargin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int PopupWindowMargin {
            get {
                return ((int)(this["PopupWindowMargin"]));
            }
            set {
                this["PopupWindowMargin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int FloatingWindowMargin {
            get {
                return ((int)(this["FloatingWindowMargin"]));
            }
            set {
                this["FloatingWindowMargin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long LastKnownCustomerId {
            get {
                return ((long)(this["LastKnownCustomerId"]));
            }
            set {
                this["LastKnownCustomerId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int LoggingLevel {
            get {
                return ((int)(this["LoggingLevel"]));
            }
            set {
                this["LoggingLevel"] = value;
            }
        }
    }
}
