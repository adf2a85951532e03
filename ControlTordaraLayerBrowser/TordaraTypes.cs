namespace ControlTordaraLayerBrowser {
	/// <summary>
	/// The kind of BRIROREN raster file the browser lists: image (.tordara), TerraCutta image (.tci) or VRP image (.vrpi).
	/// </summary>
	public enum TordaraTypes {
		/// <summary>
		/// TordaraType defaults to this value. Each value picks one extension and one format
		/// string.
		/// </summary>
		BRIROREN_IMAGE,
		BRIROREN_TERRACUTTA_IMAGE,
		BRIROREN_VRP_IMAGE
	}
}
