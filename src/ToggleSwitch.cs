/*
 * Setting toggle shows onObject and hides offObject when true, and the reverse when false; reading
 * it returns the last value set.
 */
using UnityEngine;

public class ToggleSwitch : MonoBehaviour
{
    [SerializeField] GameObject onObject;
    [SerializeField] GameObject offObject;

    bool _toggle;

    public bool toggle
    {
        get { return _toggle; }
        set
        {
            _toggle = value;
            onObject.SetActive(value);
            offObject.SetActive(!value);
        }
    }
}
