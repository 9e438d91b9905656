/*
 * Exercises GenericEventManager from UI buttons. Start registers one logging handler for each of
 * six test events, and each button dispatches one event with either Dispatch or DispatchAsync.
 * Some handlers remove themselves or dispatch another event during their own call, so the log
 * shows how the manager behaves when listeners change or dispatches nest mid-dispatch. Event 1 is
 * plain, event 2 removes its own listener, event 3 dispatches event 4, and event 5 removes itself
 * and then dispatches event 6.
 */
using UnityEngine;

public class TestEventManager : MonoBehaviour {

	// Use this for initialization
	public void Start () {
        // Listeners are added only here. Of the six, only handlers 2 and 5 remove themselves.
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnTestDispatch, OnTestDispatch);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnTestDispatch2, OnTestDispatch2);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnTestDispatch3, OnTestDispatch3);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnTestDispatch4, OnTestDispatch4);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnTestDispatch5, OnTestDispatch5);
        MonoSingleton<GenericEventManager>.Instance.AddListener(EGlobalEvent.OnTestDispatch6, OnTestDispatch6);
    }

    void OnTestDispatch6()
    {
        Debug.Log("OnTestDispatch6 Test");
    }

    void OnTestDispatch5()
    {
        Debug.Log("OnTestDispatch5 Test");
        // Removal is requested before the nested dispatch of event 6, so one call tests both
        // cases.
        MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnTestDispatch5, OnTestDispatch5);
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnTestDispatch6);
    }

    void OnTestDispatch4()
    {
        Debug.Log("OnTestDispatch4 Test");
    }

    void OnTestDispatch3()
    {
        Debug.Log("OnTestDispatch3 Test");
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnTestDispatch4);
    }

    void OnTestDispatch2()
    {
        Debug.Log("OnTestDispatch2 Test");
        // Asks the manager to drop the very handler that is running.
        MonoSingleton<GenericEventManager>.Instance.RemoveListener(EGlobalEvent.OnTestDispatch2, OnTestDispatch2);
    }

    void OnTestDispatch()
    {
        Debug.Log("OnTestDispatch Test");
    }

    public void OnTestDispatchClicked()
    {
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnTestDispatch);
    }

    public void OnTestDispatchAsyncClicked()
    {
        // Each test has a Dispatch button and a DispatchAsync button, so the two paths can be
        // compared on the same handlers.
        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnTestDispatch);
    }

    public void OnTestDispatchWithRemove()
    {
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnTestDispatch2);
    }

    public void OnTestDispatchAsyncWithRemove()
    {
        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnTestDispatch2);
    }

    public void OnTestDispatchInDispatch()
    {
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnTestDispatch3);
    }

    public void OnTestDispatchAsyncInDispatch()
    {
        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnTestDispatch3);
    }

    public void OnTestDispatchInDispatchRemove()
    {
        MonoSingleton<GenericEventManager>.Instance.Dispatch(EGlobalEvent.OnTestDispatch5);
    }

    public void OnTestDispatchAsyncInDispatchRemove()
    {
        MonoSingleton<GenericEventManager>.Instance.DispatchAsync(EGlobalEvent.OnTestDispatch5);
    }
}
