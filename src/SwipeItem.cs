/*
 * Base class for items placed in a Swiper. Init stores the owner and index, and a tap calls
 * OnSelect, which by default makes the owner select this index.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwipeItem : MonoBehaviour
{
    protected int index;
    protected Swiper owner;

    [SerializeField] protected Button button;

    public string id { get; private set; }

    public virtual void Init(Swiper owner, int index, string id)
    {
        this.owner = owner;
        this.index = index;
        this.id = id;
        // Cleared first because Swiper.Init reuses existing items, which would otherwise gain one
        // more listener per call.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            OnSelect();
        });
    }
	
	protected virtual void OnSelect()
	{
		owner.Change(index);
	}

    protected void SetFocused() => owner.SetFocusIndex(index);

    protected bool IsFocusedOnItem() => owner.IsFocusedOnIndex(index);

    protected void SetAsDefaultItem() => owner.SetInitialFocusedIndex(index); 
}
