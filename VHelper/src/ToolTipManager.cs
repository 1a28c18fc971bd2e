/*
 * Runs one shared hover popup for the whole application. Callers report the hovered target through
 * Show, or pass a null provider when the pointer leaves. A new target restarts a show delay, and
 * leaving an open popup starts a 900 ms hide delay that is cancelled if the pointer comes back.
 * The callback is told the target when content appears and null when it goes away. The timers bind
 * to the dispatcher of the thread that first touches the class, so all calls must stay on that UI
 * thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

public static partial class ToolTipManager
{
    private static TooltipProvider currentProvider;
    private static object currentTarget;
    private static Action<object> currentCallback;
    private static readonly Popup popup;
    private static readonly Border border;
    private static readonly DispatcherTimer showTimer;
    private static readonly DispatcherTimer hideTimer;
    /// <summary>
    /// True while the latest Show call named a target; ScheduleHide and the hide tick treat it as
    /// the pointer still being on the target.
    /// </summary>
    private static bool isPointerOver;

    static ToolTipManager()
    {
        popup = new Popup();
        border = new Border();
        showTimer = new DispatcherTimer();
        hideTimer = new DispatcherTimer();
        // No delay is set on this popup, so this reads the service's default initial delay, once.
        showTimer.Interval = TimeSpan.FromMilliseconds(ToolTipService.GetInitialShowDelay(popup));
        showTimer.Tick += OnShowTimerTick;
        hideTimer.Interval = TimeSpan.FromMilliseconds(900d);
        hideTimer.Tick += OnHideTimerTick;
        border.SetResourceReference(Border.BackgroundProperty, SystemColors.ControlBrushKey);
        border.SetResourceReference(Border.BorderBrushProperty, SystemColors.ControlDarkBrushKey);
        border.BorderThickness = new Thickness(1d);
        border.CornerRadius = new CornerRadius(2d);
        border.Padding = new Thickness(4d, 2d, 4d, 2d);
        border.MouseEnter += OnBorderMouseEnter;
        border.MouseLeave += OnBorderMouseLeave;
        popup.AllowsTransparency = true;
        popup.Child = border;
        popup.Placement = PlacementMode.MousePoint;
        popup.HorizontalOffset = 16d;
        popup.VerticalOffset = 16d;
        popup.PopupAnimation = PopupAnimation.Fade;
        // StaysOpen stops the popup from closing on outside clicks, and only this class can close
        // it.
        popup.StaysOpen = true;
    }

    public static void Show(TooltipProvider provider, object target, Action<object> callback)
    {
        if (provider == null)
        {
            currentCallback?.Invoke(null);
            showTimer.Stop();
            // The flag is cleared before ScheduleHide so that its guard can pass. A popup that is
            // not yet open just drops the pending request.
            bool wasOver = isPointerOver;
            isPointerOver = false;
            if (popup.IsOpen)
            {
                if (wasOver)
                    ScheduleHide();
            }
            else
            {
                ClearState();
            }
        }
        else
        {
            isPointerOver = true;
            hideTimer.Stop();
            // The same provider and target while waiting changes nothing, so repeated move events
            // do not restart the delay.
            if (provider != currentProvider || target != currentTarget)
            {
                showTimer.Stop();
                ClosePopup();
                currentProvider = provider;
                currentTarget = target;
                currentCallback = callback;
                showTimer.Start();
            }
            else if (popup.IsOpen)
            {
                currentCallback?.Invoke(target);
            }
        }
    }

    public static void Hide()
    {
        showTimer.Stop();
        ClosePopup();
        ClearState();
        isPointerOver = false;
    }

    private static void OnShowTimerTick(object sender, EventArgs e)
    {
        showTimer.Stop();
        OpenPopup();
    }

    private static void OpenPopup()
    {
        if (currentProvider != null)
        {
            object content = currentProvider.Invoke(currentTarget);
            border.Child = CreateContent(content);
            // A null result from the provider leaves the popup closed and tells the callback null.
            popup.IsOpen = content != null;
            currentCallback?.Invoke(content != null ? currentTarget : null);
        }
    }

    private static void ScheduleHide()
    {
        if (!popup.IsOpen || border.IsMouseOver || isPointerOver) return;
        // A running timer is not restarted, so the 900 ms count from the first request.
        if (!hideTimer.IsEnabled)
            hideTimer.Start();
    }

    private static void OnHideTimerTick(object sender, EventArgs e)
    {
        hideTimer.Stop();
        // Checked again at tick time because the pointer may have returned to the target or moved
        // onto the popup.
        if (!border.IsMouseOver && !isPointerOver)
            Hide();
    }

    private static void ClosePopup()
    {
        currentCallback?.Invoke(null);
        hideTimer.Stop();
        popup.IsOpen = false;
        // Clearing the child detaches any UIElement the provider returned, so it can be shown
        // again or placed elsewhere.
        border.Child = null;
    }

    private static void ClearState()
    {
        currentProvider = null;
        currentTarget = null;
        currentCallback = null;
    }

    private static UIElement CreateContent(object content)
    {
        if (content == null) return null;
        if (content is UIElement element) return element;
        return new TextBlock { Text = content.ToString(), TextWrapping = TextWrapping.Wrap };
    }

    /// <summary>
    /// The pointer came onto the open popup: a pending hide is cancelled.
    /// </summary>
    private static void OnBorderMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        hideTimer.Stop();
    }

    /// <summary>
    /// The pointer left the popup: the hide delay starts unless it is back on the target.
    /// </summary>
    private static void OnBorderMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        ScheduleHide();
    }
}
