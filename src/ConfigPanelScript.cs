/*
 * While this panel is enabled, it watches the ConfigScript's JSON form and passes it to
 * ConfigIO.Write once changes have settled for one second. Disabling the panel disposes the watch.
 */
using UnityEngine;
using UniRx;
using System;

public class ConfigPanelScript : MonoBehaviour {

	private static readonly int CONFIG_CHANGE_DETECT_INTERVAL_MILLIS = 1000;

	private ConfigScript configScript;
	private IDisposable disposable;

    void Awake()
    {
        configScript =  FindObjectOfType<ConfigScript>();
    }

	void OnEnable()
	{
		// Skip(1) drops the JSON observed on enable, so opening the panel writes nothing until a
		// setting changes. Throttle turns a burst of edits into one write after 1000 ms of quiet.
		disposable = configScript
			.ObserveEveryValueChanged(ConfigConverter.ToJson)
			.Skip(1)
			.Throttle(TimeSpan.FromMilliseconds(CONFIG_CHANGE_DETECT_INTERVAL_MILLIS))
			.Subscribe(ConfigIO.Write);
    }

	void OnDisable()
	{
		if(this.disposable != null)
		{
			this.disposable.Dispose();
			this.disposable = null;
		}
	}
}
