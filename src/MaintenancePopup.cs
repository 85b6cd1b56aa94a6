/*
 * Counts down maintenance seconds from int metadata, redrawing the time every second and hiding
 * once the count passes zero.
 */
using UnityEngine;

public class MaintenancePopup : Popup
{
    [SerializeField]
    private RTLTMPro.RTLTextMeshPro timeText;

    int endTime;

    public override void Show(Data data)
    {
        base.Show(data);
        this.endTime = (int)data.metadata;
        UpdateTime();
        InvokeRepeating(nameof(UpdateTime), 1f, 1f);
    }

    public void UpdateTime()
    {
        timeText.text = Utils.toTimeFormat(this.endTime);
        // The value is drawn before the decrement, so a start of 2 shows 2, 1 and 0, then hides.
        this.endTime--;

        if (this.endTime < 0)
        {
            Hide();
        }
    }

    public override void Hide()
    {
        CancelInvoke("UpdateTime");
        base.Hide();
    }
}
