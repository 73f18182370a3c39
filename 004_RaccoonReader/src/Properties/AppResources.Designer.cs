namespace RaccoonReader.Properties {
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class AppResources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        internal AppResources() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RaccoonReader.Properties.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        public static string AboutView_Art {
            get {
                return ResourceManager.GetString("AboutView_Art", resourceCulture);
            }
        }
        public static string AboutView_ArtistsNames {
            get {
                return ResourceManager.GetString("AboutView_ArtistsNames", resourceCulture);
            }
        }
        public static string AboutView_Buy {
            get {
                return ResourceManager.GetString("AboutView_Buy", resourceCulture);
            }
        }
        public static string AboutView_BuyTheApp {
            get {
                return ResourceManager.GetString("AboutView_BuyTheApp", resourceCulture);
            }
        }
        public static string AboutView_Developers {
            get {
                return ResourceManager.GetString("AboutView_Developers", resourceCulture);
            }
        }
        public static string AboutView_DevelopersNames {
            get {
                return ResourceManager.GetString("AboutView_DevelopersNames", resourceCulture);
            }
        }
        public static string AboutView_Facebook {
            get {
                return ResourceManager.GetString("AboutView_Facebook", resourceCulture);
            }
        }
        public static string AboutView_FacebookProductPage {
            get {
                return ResourceManager.GetString("AboutView_FacebookProductPage", resourceCulture);
            }
        }
        public static string AboutView_FacebookUrl {
            get {
                return ResourceManager.GetString("AboutView_FacebookUrl", resourceCulture);
            }
        }
        public static string AboutView_FullVersionDescription {
            get {
                return ResourceManager.GetString("AboutView_FullVersionDescription", resourceCulture);
            }
        }
        public static string AboutView_LightVersionDescription {
            get {
                return ResourceManager.GetString("AboutView_LightVersionDescription", resourceCulture);
            }
        }
        public static string AboutView_PageTitle {
            get {
                return ResourceManager.GetString("AboutView_PageTitle", resourceCulture);
            }
        }
        public static string AboutView_Review {
            get {
                return ResourceManager.GetString("AboutView_Review", resourceCulture);
            }
        }
        public static string AboutView_Site {
            get {
                return ResourceManager.GetString("AboutView_Site", resourceCulture);
            }
        }
        public static string AboutView_SiteUrl {
            get {
                return ResourceManager.GetString("AboutView_SiteUrl", resourceCulture);
            }
        }
        public static string AboutView_SupportMessage {
            get {
                return ResourceManager.GetString("AboutView_SupportMessage", resourceCulture);
            }
        }
        public static string AboutView_Version {
            get {
                return ResourceManager.GetString("AboutView_Version", resourceCulture);
            }
        }
        public static string AllBooks_PageTitle {
            get {
                return ResourceManager.GetString("AllBooks_PageTitle", resourceCulture);
            }
        }
        public static string Application_Title {
            get {
                return ResourceManager.GetString("Application_Title", resourceCulture);
            }
        }
        public static string ApplicationLite_Title {
            get {
                return ResourceManager.GetString("ApplicationLite_Title", resourceCulture);
            }
        }
        public static string AppSettingsView_DisplayName {
            get {
                return ResourceManager.GetString("AppSettingsView_DisplayName", resourceCulture);
            }
        }
        public static string AuthorBooksView_PageTitle {
            get {
                return ResourceManager.GetString("AuthorBooksView_PageTitle", resourceCulture);
            }
        }
        public static string AuthorsPage_PageTitle {
            get {
                return ResourceManager.GetString("AuthorsPage_PageTitle", resourceCulture);
            }
        }
        public static string BasePaginator_BookEndWord {
            get {
                return ResourceManager.GetString("BasePaginator_BookEndWord", resourceCulture);
            }
        }
        public static string BookTitleView_BookTitle {
            get {
                return ResourceManager.GetString("BookTitleView_BookTitle", resourceCulture);
            }
        }
        public static string Catalog {
            get {
                return ResourceManager.GetString("Catalog", resourceCulture);
            }
        }
        public static string DeleteDialogView_Cancel {
            get {
                return ResourceManager.GetString("DeleteDialogView_Cancel", resourceCulture);
            }
        }
        public static string DeleteDialogView_Delete {
            get {
                return ResourceManager.GetString("DeleteDialogView_Delete", resourceCulture);
            }
        }
        public static string DeleteDialogView_Text {
            get {
                return ResourceManager.GetString("DeleteDialogView_Text", resourceCulture);
            }
        }
        public static string DropBoxDialogView_Cancel {
            get {
                return ResourceManager.GetString("DropBoxDialogView_Cancel", resourceCulture);
            }
        }
        public static string DropBoxDialogView_Email {
            get {
                return ResourceManager.GetString("DropBoxDialogView_Email", resourceCulture);
            }
        }
        public static string DropBoxDialogView_Login {
            get {
                return ResourceManager.GetString("DropBoxDialogView_Login", resourceCulture);
            }
        }
        public static string DropBoxDialogView_PageTitle {
            get {
                return ResourceManager.GetString("DropBoxDialogView_PageTitle", resourceCulture);
            }
        }
        public static string DropBoxDialogView_Password {
            get {
                return ResourceManager.GetString("DropBoxDialogView_Password", resourceCulture);
            }
        }
        public static string DropBoxDialogView_ResultSuccess {
            get {
                return ResourceManager.GetString("DropBoxDialogView_ResultSuccess", resourceCulture);
            }
        }
        public static string DropBoxView_BookLimitIsReached {
            get {
                return ResourceManager.GetString("DropBoxView_BookLimitIsReached", resourceCulture);
            }
        }
        public static string DropBoxView_ErrorDuringDownloading {
            get {
                return ResourceManager.GetString("DropBoxView_ErrorDuringDownloading", resourceCulture);
            }
        }
        public static string DropboxView_PageTitle {
            get {
                return ResourceManager.GetString("DropboxView_PageTitle", resourceCulture);
            }
        }
        public static string GoToPageDialogView_Cancel {
            get {
                return ResourceManager.GetString("GoToPageDialogView_Cancel", resourceCulture);
            }
        }
        public static string GoToPageDialogView_Go {
            get {
                return ResourceManager.GetString("GoToPageDialogView_Go", resourceCulture);
            }
        }
        public static string GoToPageDialogView_PageNumber {
            get {
                return ResourceManager.GetString("GoToPageDialogView_PageNumber", resourceCulture);
            }
        }
        public static string GoToPageDialogView_PagePercent {
            get {
                return ResourceManager.GetString("GoToPageDialogView_PagePercent", resourceCulture);
            }
        }
        public static string MainPageItem_About {
            get {
                return ResourceManager.GetString("MainPageItem_About", resourceCulture);
            }
        }
        public static string MainPageItem_Settings {
            get {
                return ResourceManager.GetString("MainPageItem_Settings", resourceCulture);
            }
        }
        public static string Message_ErrorConnectingDropbox {
            get {
                return ResourceManager.GetString("Message_ErrorConnectingDropbox", resourceCulture);
            }
        }
        public static string Message_ErrorConnectingSkyDrive {
            get {
                return ResourceManager.GetString("Message_ErrorConnectingSkyDrive", resourceCulture);
            }
        }
        public static string MessageFormat_BadArchiveOrNotUtfFile {
            get {
                return ResourceManager.GetString("MessageFormat_BadArchiveOrNotUtfFile", resourceCulture);
            }
        }
        public static string MessageFormat_ErrorDeletingFile {
            get {
                return ResourceManager.GetString("MessageFormat_ErrorDeletingFile", resourceCulture);
            }
        }
        public static string MessageFormat_ErrorLoadingBook {
            get {
                return ResourceManager.GetString("MessageFormat_ErrorLoadingBook", resourceCulture);
            }
        }
        public static string MessageInsufficientSpace {
            get {
                return ResourceManager.GetString("MessageInsufficientSpace", resourceCulture);
            }
        }
        public static string PageBookView_Brightness {
            get {
                return ResourceManager.GetString("PageBookView_Brightness", resourceCulture);
            }
        }
        public static string ProposalToBuy_Agreement {
            get {
                return ResourceManager.GetString("ProposalToBuy_Agreement", resourceCulture);
            }
        }
        public static string ProposalToBuy_Refuse {
            get {
                return ResourceManager.GetString("ProposalToBuy_Refuse", resourceCulture);
            }
        }
        public static string ProposalToBuy_Text {
            get {
                return ResourceManager.GetString("ProposalToBuy_Text", resourceCulture);
            }
        }
        public static string ProposalToReview_Agreement {
            get {
                return ResourceManager.GetString("ProposalToReview_Agreement", resourceCulture);
            }
        }
        public static string ProposalToReview_Refuse {
            get {
                return ResourceManager.GetString("ProposalToReview_Refuse", resourceCulture);
            }
        }
        public static string ProposalToReview_Text {
            get {
                return ResourceManager.GetString("ProposalToReview_Text", resourceCulture);
            }
        }
        public static string Read {
            get {
                return ResourceManager.GetString("Read", resourceCulture);
            }
        }
        public static string RecentBooks_PageTitle {
            get {
                return ResourceManager.GetString("RecentBooks_PageTitle", resourceCulture);
            }
        }
        public static string SettingsView_FontBig {
            get {
                return ResourceManager.GetString("SettingsView_FontBig", resourceCulture);
            }
        }
        public static string SettingsView_FontMedium {
            get {
                return ResourceManager.GetString("SettingsView_FontMedium", resourceCulture);
            }
        }
        public static string SettingsView_FontSmall {
            get {
                return ResourceManager.GetString("SettingsView_FontSmall", resourceCulture);
            }
        }
        public static string SettingsView_LanguageSelectionTitle {
            get {
                return ResourceManager.GetString("SettingsView_LanguageSelectionTitle", resourceCulture);
            }
        }
        public static string SettingsView_ThemesTitle {
            get {
                return ResourceManager.GetString("SettingsView_ThemesTitle", resourceCulture);
            }
        }
        public static string SkyDriveDialogView_PageTitle {
            get {
                return ResourceManager.GetString("SkyDriveDialogView_PageTitle", resourceCulture);
            }
        }
        public static string SkyDriveView_PageTitle {
            get {
                return ResourceManager.GetString("SkyDriveView_PageTitle", resourceCulture);
            }
        }
        public static string StorageName_Dropbox {
            get {
                return ResourceManager.GetString("StorageName_Dropbox", resourceCulture);
            }
        }
        public static string StorageName_SkyDrive {
            get {
                return ResourceManager.GetString("StorageName_SkyDrive", resourceCulture);
            }
        }
        public static string StoragesView_Back {
            get {
                return ResourceManager.GetString("StoragesView_Back", resourceCulture);
            }
        }
        public static string StoragesView_Download {
            get {
                return ResourceManager.GetString("StoragesView_Download", resourceCulture);
            }
        }
        public static string StoragesView_Open {
            get {
                return ResourceManager.GetString("StoragesView_Open", resourceCulture);
            }
        }
        public static string StoragesViewModel_DisplayName {
            get {
                return ResourceManager.GetString("StoragesViewModel_DisplayName", resourceCulture);
            }
        }
        public static string TextSettingsView_Alignment {
            get {
                return ResourceManager.GetString("TextSettingsView_Alignment", resourceCulture);
            }
        }
        public static string TextSettingsView_DisplayName {
            get {
                return ResourceManager.GetString("TextSettingsView_DisplayName", resourceCulture);
            }
        }
        public static string TextSettingsView_Font {
            get {
                return ResourceManager.GetString("TextSettingsView_Font", resourceCulture);
            }
        }
        public static string TextSettingsView_FontSize {
            get {
                return ResourceManager.GetString("TextSettingsView_FontSize", resourceCulture);
            }
        }
        public static string TextSettingsView_PageChange {
            get {
                return ResourceManager.GetString("TextSettingsView_PageChange", resourceCulture);
            }
        }
        public static string TextSettingsView_PageChangeCurlePages {
            get {
                return ResourceManager.GetString("TextSettingsView_PageChangeCurlePages", resourceCulture);
            }
        }
        public static string TextSettingsView_PageChangeNonePages {
            get {
                return ResourceManager.GetString("TextSettingsView_PageChangeNonePages", resourceCulture);
            }
        }
        public static string TextSettingsView_PageChangeSlidingPages {
            get {
                return ResourceManager.GetString("TextSettingsView_PageChangeSlidingPages", resourceCulture);
            }
        }
        public static string TextSettingsView_PageOrientation {
            get {
                return ResourceManager.GetString("TextSettingsView_PageOrientation", resourceCulture);
            }
        }
        public static string TextSettingsView_PageOrientationAuto {
            get {
                return ResourceManager.GetString("TextSettingsView_PageOrientationAuto", resourceCulture);
            }
        }
        public static string TextSettingsView_PageOrientationLandscape {
            get {
                return ResourceManager.GetString("TextSettingsView_PageOrientationLandscape", resourceCulture);
            }
        }
        public static string TextSettingsView_PageOrientationPortrait {
            get {
                return ResourceManager.GetString("TextSettingsView_PageOrientationPortrait", resourceCulture);
            }
        }
        public static string TextSettingsView_SkinBlue {
            get {
                return ResourceManager.GetString("TextSettingsView_SkinBlue", resourceCulture);
            }
        }
        public static string TextSettingsView_SkinRaccoon {
            get {
                return ResourceManager.GetString("TextSettingsView_SkinRaccoon", resourceCulture);
            }
        }
        public static string TextSettingsView_Skins {
            get {
                return ResourceManager.GetString("TextSettingsView_Skins", resourceCulture);
            }
        }
        public static string TileManager_AskAboutPin {
            get {
                return ResourceManager.GetString("TileManager_AskAboutPin", resourceCulture);
            }
        }
        public static string TileManager_BookmarkHasBeenAlreadyCreated {
            get {
                return ResourceManager.GetString("TileManager_BookmarkHasBeenAlreadyCreated", resourceCulture);
            }
        }
        public static string TileManager_NoThanks {
            get {
                return ResourceManager.GetString("TileManager_NoThanks", resourceCulture);
            }
        }
        public static string TileManager_Pin {
            get {
                return ResourceManager.GetString("TileManager_Pin", resourceCulture);
            }
        }
    }
}
