/*
 * Base for persistent data singletons: each subclass passes itself as D and its change type as P,
 * survives scene loads, and notifies listeners through OnDataChanged.
 */
using System;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

public class DataChangedParam {
}

public class DataManager<D,P> : MonoSingleton<D> 
    where D : DataManager<D, P> 
    where P : DataChangedParam
{

    public Action<P> OnDataChanged;

    protected override void Awake() {
        base.Awake();

        DontDestroyOnLoad(this.gameObject);
    }

    public void TriggerDataChanged(P param) {
        if (null != OnDataChanged) {
            OnDataChanged(param);
        }
    }




}
