namespace InTheHand.Win32
{
	/// <summary>
	/// A key of the registry: its native handle and name.
	/// </summary>
	public sealed class RegistryKey
	{
		private uint m_handle;
		private string m_name;
		private bool m_writable;
		private bool m_isRoot;

		internal RegistryKey(uint handle, string name, bool writable, bool isRoot)
		{
			m_handle = handle;
			m_name = name;
			m_writable = writable;
			m_isRoot = isRoot;
		}
	}
}
