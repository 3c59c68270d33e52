using UnityEngine;

/// <summary>
/// The scene's roots: UI parents (widgets, log entries), the tooltip and cursor, and the background roots.
/// </summary>
[DisallowMultipleComponent]
public class Roots : MonoBehaviour
{
	/// <summary>
	/// Found on first use and cached; looked up again if the cached object is destroyed.
	/// </summary>
	private static Roots m_Instance = null;
	public static Roots instance
	{
		get
		{
			if(m_Instance == null)
			{
				m_Instance = FindObjectOfType<Roots>();
			}
			return m_Instance;
		}
	}

	public Tooltip tooltip;
	public Cursor cursor;

	[Header("Roots")]
	public Transform backgroundSystem;
	public Transform backgroundFX;
	public Transform logEntries;
	public Transform turretWidgets;
	public Transform npcWidgets;
}
