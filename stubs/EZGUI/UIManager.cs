// Stand-in for the EZ GUI plug-in: UIManager (pointer listeners fed by the host's touches) and POINTER_INFO.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct POINTER_INFO
{
    public enum INPUT_EVENT { NO_CHANGE, PRESS, TAP, RELEASE, RELEASE_OFF, MOVE, DRAG }

    public Camera camera;
    public RaycastHit hitInfo;
    public INPUT_EVENT evt;
    public Vector3 devicePos;
    public Vector3 inputDelta;
    public Ray ray;
}

/// <summary>
/// A static class fed by TouchDown, TouchMove, TouchUp and Hover here. In EZ GUI, UIManager is a
/// scene MonoBehaviour reached through UIManager.instance that polls the mouse and touches itself.
/// </summary>
public static class UIManager
{
    public delegate void PointerInfoDelegate(POINTER_INFO ptr);

    /// <summary>
    /// A fixed constant here, where EZ GUI lets the UIManager's dragThreshold field set it in the
    /// inspector.
    /// </summary>
    private const float DragThreshold = 4f;
    private static readonly List<PointerInfoDelegate> listeners = new List<PointerInfoDelegate>();
    private static Camera pressCamera;
    private static Vector2 lastPos;
    private static float moved;
    private static bool dragged;

    public static void AddMouseTouchPtrListener(PointerInfoDelegate del) { listeners.Add(del); }
    public static void RemoveMouseTouchPtrListener(PointerInfoDelegate del) { listeners.Remove(del); }

    public static void Reset()
    {
        listeners.Clear();
        pressCamera = null;
        lastPos = Vector2.zero;
        moved = 0f;
        dragged = false;
    }

    public static void TouchDown(Vector2 screenPos)
    {
        lastPos = screenPos;
        moved = 0f;
        dragged = false;
        pressCamera = CameraAt(screenPos);
        Input.SetTouches(new Touch(0, screenPos, TouchPhase.Began));
        Send(screenPos, POINTER_INFO.INPUT_EVENT.PRESS, pressCamera);
    }

    public static void TouchMove(Vector2 screenPos)
    {
        Vector2 delta = screenPos - lastPos;
        moved += delta.magnitude;
        dragged |= moved >= DragThreshold;
        Input.SetTouches(new Touch(0, screenPos, TouchPhase.Moved, delta));
        Send(screenPos, POINTER_INFO.INPUT_EVENT.DRAG, CameraAt(screenPos));
    }

    public static void TouchUp(Vector2 screenPos)
    {
        Camera cam = CameraAt(screenPos);
        Input.SetTouches(new Touch(0, screenPos, TouchPhase.Ended, screenPos - lastPos));
        POINTER_INFO.INPUT_EVENT evt = cam != pressCamera ? POINTER_INFO.INPUT_EVENT.RELEASE_OFF
            : dragged ? POINTER_INFO.INPUT_EVENT.RELEASE : POINTER_INFO.INPUT_EVENT.TAP;
        Send(screenPos, evt, cam);
        pressCamera = null;
    }

    public static void Hover(Vector2 screenPos) { Send(screenPos, POINTER_INFO.INPUT_EVENT.MOVE, CameraAt(screenPos)); }

    // The enabled camera whose pixel rect holds the point, highest depth first.
    private static Camera CameraAt(Vector2 p)
    {
        Camera best = null;
        foreach (Camera c in Camera.allCameras)
        {
            if (c.pixelRect.Contains(p) && (best == null || c.depth > best.depth))
            {
                best = c;
            }
        }
        return best;
    }

    private static void Send(Vector2 p, POINTER_INFO.INPUT_EVENT evt, Camera cam)
    {
        var ptr = new POINTER_INFO { camera = cam, evt = evt, devicePos = p, inputDelta = p - lastPos };
        lastPos = p;
        if (cam != null)
        {
            ptr.ray = cam.ScreenPointToRay(p);
            Physics.Raycast(ptr.ray, out ptr.hitInfo, Mathf.Infinity, cam.cullingMask);
        }
        foreach (PointerInfoDelegate listener in listeners.ToArray())
        {
            try
            {
                listener(ptr);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
