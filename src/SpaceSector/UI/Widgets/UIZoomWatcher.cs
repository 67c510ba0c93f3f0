/*
 * Watches for the mouse wheel zooming out while the globe view sits at its maximum distance, and
 * fills a progress bar as the scrolling continues. When progress reaches 1 it opens the starmap at
 * the current location and holds the bar full for a few refreshes. Two countdown timers gate when
 * a zoom attempt can start: duringWheel tracks recent wheel use, and duringProgress keeps an
 * attempt alive between wheel ticks.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIZoomWatcher : ManualBehaviour
{
    [SerializeField]
    private UIGame uiGame;
    [SerializeField]
    private GameObject contentGroup;
    [SerializeField]
    private Image progressBar;
    public float progress;
    public float duringWheel;
    public float duringProgress;
    public bool canZoom;
    public int showFrame;
    private int zoomPurpose;

    protected override void _OnOpen()
    {
    }

    protected override void _OnClose()
    {
    }

    protected override void _OnUpdate()
    {
        // Only wheel movement in the zoom-out direction counts; zoom-in becomes 0.
        float zoomOut = Mathf.Max(0.0f, -VFInput.mouseWheel * GameCamera.camZoomSens);
        bool wheeling = (double) zoomOut > 0.00100000004749745;
        if (!this.canZoom)
        {
            this.duringProgress = 0.0f;
            this.progress = 0.0f;
            this.RefreshUI();
        }
        // While unavailable, the condition is rechecked only after both timers reach zero, so
        // after DoZoomed sets duringWheel to 1 there is a 1-second pause.
        if (this.canZoom)
        {
            this.canZoom = this.CheckZoomCondition();
        }
        else if ((double) this.duringWheel == 0.0 && (double) this.duringProgress == 0.0)
        {
            this.canZoom = this.CheckZoomCondition();
        }
        if (this.canZoom)
        {
            // An attempt starts only from a fresh wheel gesture, so scrolling that was already
            // under way when the condition became true does not count.
            if (wheeling && (double) this.duringWheel == 0.0 && (double) this.duringProgress == 0.0)
                this.duringProgress = 0.7f;
            if (wheeling && (double) this.duringProgress > 0.0)
                this.duringProgress = 0.7f;
            // Example: a zoomOut of 0.4 per frame adds 0.25, reaching 1 after four frames. Letting
            // the 0.7-second window lapse resets progress to 0.
            if ((double) this.duringProgress > 0.0)
                this.progress += zoomOut * 0.625f;
            else
                this.progress = 0.0f;
            if ((double) this.progress >= 1.0)
                this.DoZoomed();
        }
        // Each wheel tick keeps duringWheel at 0.14 seconds or more, so it measures how recently
        // the wheel moved.
        if (wheeling && (double) this.duringWheel < 0.140000001192093)
            this.duringWheel = 0.14f;
        this.duringWheel -= Time.deltaTime;
        if ((double) this.duringWheel < 0.0)
            this.duringWheel = 0.0f;
        this.duringProgress -= Time.deltaTime;
        if ((double) this.duringProgress < 0.0)
            this.duringProgress = 0.0f;
        this.RefreshUI();
    }

    private bool CheckZoomCondition()
    {
        // Purpose 1 (open the starmap) is the only purpose set here.
        this.zoomPurpose = 0;
        if (UIGame.viewMode == EViewMode.Globe && UIGame.viewModeReady && (GameCamera.instance.planetPoser.maxDistanceReached && !VFInput.inFullscreenGUI))
        {
            this.zoomPurpose = 1;
            return true;
        }
        return false;
    }

    public void DoZoomed()
    {
        if (this.zoomPurpose == 1)
            this.uiGame.OpenStarmapWithCurrentLocation();
        this.canZoom = false;
        this.duringWheel = 1f;
        this.duringProgress = 0.0f;
        this.progress = 0.0f;
        this.showFrame = 5;
        this.RefreshUI();
    }

    /// <summary>
    /// While showFrame is positive the bar shows full; otherwise it shows only when progress is
    /// above 0.001. showFrame counts down once per call and stops at zero.
    /// </summary>
    private void RefreshUI()
    {
        this.contentGroup.SetActive((this.showFrame > 0 ? 1 : ((double) this.progress > 0.00100000004749745 ? 1 : 0)) != 0);
        this.progressBar.fillAmount = this.showFrame > 0 ? 1f : this.progress;
        --this.showFrame;
        if (this.showFrame >= 0)
            return;
        this.showFrame = 0;
    }
}
