namespace Jallavik.SecurityConfig.Core
{
    using System.Windows.Forms;

    /// <summary>
    /// Jallavik Security Configurator Based Form Interface
    /// </summary>
    public interface ISecurityConfigWinForm
    {
        /// <summary>
        /// Update messages in Status Bar in background thread.
        /// </summary>
        /// <param name="msg">Messages to display</param>
        void UpdateStatusTextInWorkerThread(string msg);

        /// <summary>
        ///  Focuses this instance.
        /// </summary>
        /// <returns>true if focused</returns>
        bool Focus();

        /// <summary>
        /// Uis the state.
        /// </summary>
        /// <param name="Running">if set to <c>true</c> [running].</param>
        void UiState(bool Running);
        
        /// <summary>
        ///  Stops the start jallavik windows service.
        /// </summary>
        void StopStartJallavikWindowsService();

        /// <summary>
        ///  Refresh the form UI.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Gets the IIS reader.
        /// </summary>
        IISReadHelper IISReader { get; }

        /// <summary>
        /// Gets the service path only.
        /// </summary>
        string ServicePathOnly { get; }
        
        /// <summary>
        /// Gets the site combo box.
        /// </summary>
        ComboBox SiteComboBox { get; }

        /// <summary>
        /// Gets the DB name label.
        /// </summary>
        Control DBNameLabel { get; }

        /// <summary>
        /// Gets the assets path edit.
        /// </summary>
        Control AssetsPathEdit { get; }

        /// <summary>
        /// Gets the private assets path edit.
        /// </summary>
        Control PrivateAssetsPathEdit { get; }

	/// <summary>
	/// Gets the LblAssetsPathEdit.
	/// </summary>
	Control LblAssetsPathEdit { get; }

	/// <summary>
	/// Gets the LblDBName.
	/// </summary>
	Control LblDBName { get; }

	/// <summary>
	/// Called by SiteComboHelper after a non-first combo entry is chosen and the site fields are
	/// set. It is expected to fill the database labels from the current state.
	/// </summary>
	void PopulateDBLabels();

	/// <summary>
	/// Gets the LblDBServer.
	/// </summary>
	Control LblDBServer { get; }
	
	/// <summary>
	/// Gets the LblSiteId.
	/// </summary>
	Control LblSiteId { get; }
    }
}
