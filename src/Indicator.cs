/*
 * Holds an integer and rewrites its text, in the locale's digits, on every assignment.
 */
using RTLTMPro;
using UnityEngine;

public class Indicator : MonoBehaviour
{
    [SerializeField] RTLTextMeshPro valueText;

    int _value;

    public int value
    {
        get { return _value; }
        set
        {
            _value = value;
            valueText.text = value.N();
        }
    }
}
