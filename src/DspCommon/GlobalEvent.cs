/*
 * Polls the screen size every frame and raises onScreenResolutionChange once per change, then
 * stores the new size. Start seeds the stored size, so the first frame does not fire the event.
 */
using System;
using UnityEngine;

public class GlobalEvent : MonoBehaviour
{
    public static Action onScreenResolutionChange;

    int _last_screen_width;
    int _last_screen_height;

    void Start()
    {
        InitScreenResolutionVars();
    }

    void Update()
    {
        UpdateScreenResolutionVars();
    }

    void InitScreenResolutionVars()
    {
        _last_screen_width = Screen.width;
        _last_screen_height = Screen.height;
    }

    void UpdateScreenResolutionVars()
    {
        if (_last_screen_width != Screen.width || _last_screen_height != Screen.height)
        {
            // Fires before the stored size is updated, so listeners run while the old values are
            // still held.
            onScreenResolutionChange?.Invoke();

            _last_screen_width = Screen.width;
            _last_screen_height = Screen.height;
        }
    }
}
