namespace Dalrania.MediaCenter.UI {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Dalrania.MediaCenter.UI.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static byte[] Background {
            get {
                object obj = ResourceManager.GetObject("Background", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Backspace {
            get {
                object obj = ResourceManager.GetObject("Backspace", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Busy_Back_GreyScale {
            get {
                object obj = ResourceManager.GetObject("Busy_Back_GreyScale", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Busy_Front_GreyScale {
            get {
                object obj = ResourceManager.GetObject("Busy_Front_GreyScale", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static byte[] Button {
            get {
                object obj = ResourceManager.GetObject("Button", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] CheckBox {
            get {
                object obj = ResourceManager.GetObject("CheckBox", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] ChoiceIndexer {
            get {
                object obj = ResourceManager.GetObject("ChoiceIndexer", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] CommandContent {
            get {
                object obj = ResourceManager.GetObject("CommandContent", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Common {
            get {
                object obj = ResourceManager.GetObject("Common", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Common_Animations {
            get {
                object obj = ResourceManager.GetObject("Common_Animations", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Common_Colors {
            get {
                object obj = ResourceManager.GetObject("Common_Colors", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Common_Fonts {
            get {
                object obj = ResourceManager.GetObject("Common_Fonts", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Common_Globals {
            get {
                object obj = ResourceManager.GetObject("Common_Globals", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Common_Images {
            get {
                object obj = ResourceManager.GetObject("Common_Images", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Common_Sounds {
            get {
                object obj = ResourceManager.GetObject("Common_Sounds", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ContentBox {
            get {
                object obj = ResourceManager.GetObject("ContentBox", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ContentBoxDark {
            get {
                object obj = ResourceManager.GetObject("ContentBoxDark", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ContentBoxMedium {
            get {
                object obj = ResourceManager.GetObject("ContentBoxMedium", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static byte[] Control {
            get {
                object obj = ResourceManager.GetObject("Control", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] CustomButton {
            get {
                object obj = ResourceManager.GetObject("CustomButton", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ErrorBullet {
            get {
                object obj = ResourceManager.GetObject("ErrorBullet", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static byte[] Experience {
            get {
                object obj = ResourceManager.GetObject("Experience", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Experienced {
            get {
                object obj = ResourceManager.GetObject("Experienced", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap FiveStars {
            get {
                object obj = ResourceManager.GetObject("FiveStars", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap FiveStarsLow {
            get {
                object obj = ResourceManager.GetObject("FiveStarsLow", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static byte[] FocusRedirector {
            get {
                object obj = ResourceManager.GetObject("FocusRedirector", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] GalleryCommand {
            get {
                object obj = ResourceManager.GetObject("GalleryCommand", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap GalleryCommandSearchActive {
            get {
                object obj = ResourceManager.GetObject("GalleryCommandSearchActive", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap GalleryCommandSearchDormant {
            get {
                object obj = ResourceManager.GetObject("GalleryCommandSearchDormant", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap GalleryCommandSearchFocus {
            get {
                object obj = ResourceManager.GetObject("GalleryCommandSearchFocus", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap GalleryCommandSettingsActive {
            get {
                object obj = ResourceManager.GetObject("GalleryCommandSettingsActive", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap GalleryCommandSettingsDormant {
            get {
                object obj = ResourceManager.GetObject("GalleryCommandSettingsDormant", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap GalleryCommandSettingsFocus {
            get {
                object obj = ResourceManager.GetObject("GalleryCommandSettingsFocus", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap GalleryCommandViewIconsActive {
            get {
                object obj = ResourceManager.GetObject("GalleryCommandViewIconsActive", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap GalleryCommandViewIconsDormant {
            get {
                object obj = ResourceManager.GetObject("GalleryCommandViewIconsDormant", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap GalleryCommandViewIconsFocus {
            get {
                object obj = ResourceManager.GetObject("GalleryCommandViewIconsFocus", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static byte[] Library {
            get {
                object obj = ResourceManager.GetObject("Library", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ListButton_Edit_Active {
            get {
                object obj = ResourceManager.GetObject("ListButton_Edit_Active", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ListButton_Edit_Disabled {
            get {
                object obj = ResourceManager.GetObject("ListButton_Edit_Disabled", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ListButton_Edit_Dormant {
            get {
                object obj = ResourceManager.GetObject("ListButton_Edit_Dormant", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap ListButton_Edit_Focus {
            get {
                object obj = ResourceManager.GetObject("ListButton_Edit_Focus", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static byte[] ListEditor {
            get {
                object obj = ResourceManager.GetObject("ListEditor", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] ListIndexer {
            get {
                object obj = ResourceManager.GetObject("ListIndexer", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] OnScreenKeyboard {
            get {
                object obj = ResourceManager.GetObject("OnScreenKeyboard", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap OnScreenKeyboardImage {
            get {
                object obj = ResourceManager.GetObject("OnScreenKeyboardImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static byte[] Overlay {
            get {
                object obj = ResourceManager.GetObject("Overlay", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Page {
            get {
                object obj = ResourceManager.GetObject("Page", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Pivot {
            get {
                object obj = ResourceManager.GetObject("Pivot", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] PivotItem {
            get {
                object obj = ResourceManager.GetObject("PivotItem", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] RadioButton {
            get {
                object obj = ResourceManager.GetObject("RadioButton", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] RangeIndexer {
            get {
                object obj = ResourceManager.GetObject("RangeIndexer", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Rating {
            get {
                object obj = ResourceManager.GetObject("Rating", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] ScrollingDataIndexer {
            get {
                object obj = ResourceManager.GetObject("ScrollingDataIndexer", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] SelectableTextList {
            get {
                object obj = ResourceManager.GetObject("SelectableTextList", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Selector {
            get {
                object obj = ResourceManager.GetObject("Selector", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Spinner {
            get {
                object obj = ResourceManager.GetObject("Spinner", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] TextEditor {
            get {
                object obj = ResourceManager.GetObject("TextEditor", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Tile {
            get {
                object obj = ResourceManager.GetObject("Tile", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap Transparent {
            get {
                object obj = ResourceManager.GetObject("Transparent", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static byte[] VideoPlaybackExperience {
            get {
                object obj = ResourceManager.GetObject("VideoPlaybackExperience", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Wait {
            get {
                object obj = ResourceManager.GetObject("Wait", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
