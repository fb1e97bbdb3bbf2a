/*
 * Gathers the string keys for screen regions, views and modules as constants, so every user shares
 * one spelling. Only the string values matter when names are matched, and several values differ
 * from their constant names. Because these are const fields, each value is compiled into the
 * referencing assemblies, which must be rebuilt after any value changes.
 */
namespace Infrastructure.Constants
{
    public class RegionNameConstants
    {
        public const string MainContentRegion = "MainContentRegion";
        public const string MenuView = "MenuView";
        public const string PopupRegion = "PopupRegion";
        public const string InfoRegion = "InfoRegion";
        public const string InfoAndProgressView = "InfoAndProgressView";
        public const string PopupContainerRegion = "PopupContainerRegion";
        /// <summary>
        /// The value is UpdateRequiredView, so a lookup must use this constant and not the text of
        /// its name.
        /// </summary>
        public const string UpdateRequiredPopup = "UpdateRequiredView";
        public const string CostInfoAndShippingView = "CostInfoAndShippingView";
        /// <summary>
        /// Constants prefixed with M hold values that end in Module; the prefix is not part of the
        /// value.
        /// </summary>
        public const string MPopUpContainerModule = "PopUpContainerModule";
        public const string PopUpContainerView = "PopUpContainerView";
        public const string PasswordPromptView = "PasswordPromptView";
        /// <summary>
        /// Matches need this exact spelling, ModalProgessView.
        /// </summary>
        public const string ModalProgessView = "ModalProgessView";
        public const string MenuListRegion = "MenuListRegion";
        public const string InfoAndProgressBarView = "InfoAndProgressBarView";
        public const string MInfoAndProgressPartModule = "InfoAndProgressPartModule";
        public const string MSettingsPartModule = "SettingsPartModule";
        public const string SettingsTabRegion = "SettingsTabRegion";        
        public const string SettingsView = "SettingsView";
        public const string AboutView = "AboutView";
        public const string SettingsSubTabView = "SettingsSubTabView";
        public const string SettingsSubTabWordView = "SettingsSubTabWordView";
        public const string DbUpdateView = "DbUpdateView";
        /// <summary>
        /// StartRVSView further down holds the same string, so both constants address the same
        /// view.
        /// </summary>
        public const string LaunchRVSView = "LaunchRVSView";
        public const string MSprocketViewPartModule = "SprocketViewPartModule";
        public const string MFilePreviewPartModule = "FilePreviewPartModule";
        public const string SettingsSubTabRegion = "SettingsSubTabRegion";
        public const string AppSettingsView = "AppSettingsView";
        /// <summary>
        /// The value reverses the name's word order (UpdateCockpitView).
        /// </summary>
        public const string CockpitUpdateView = "UpdateCockpitView";
        public const string IDialogRegion = "IDialogRegion";
        public const string MInfrastructureModule = "InfrastructureModule";
        /// <summary>
        /// Same value as LaunchRVSView, so the two constants are interchangeable in any lookup.
        /// </summary>
        public const string StartRVSView = "LaunchRVSView";
        public const string BackupRestoreView = "BackupRestoreView";
        public const string MViewModels = "ViewModelsModule";
        

    }
    
}
