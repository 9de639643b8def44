/*
 * Base class for a settings widget that stores a key and a value; setValue is virtual so
 * subclasses can also update their controls.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CLIENT_SettingHelperIndividualScript : MonoBehaviour
{
    public string symbol;

    public float Value;

    public virtual void setValue(float newValue)
    {
        Value = newValue;
    }
}
