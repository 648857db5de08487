/*
 * Publishes its message panel to other scripts through a static instance set in Awake.
 */
using UnityEngine;

public class SettingsGUI : MonoBehaviour {

	public static SettingsGUI instance;
	public GameObject messagePanel;

	void Awake() {
		instance = this;
	}
}
