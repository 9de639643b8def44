/*
 * Keeps mouse sensitivity in PlayerPrefs under the keys xSens and ySens. Start reads them into
 * cached fields. LoadSettings copies the cache into the helper widgets when the menu opens, and
 * SaveSettings copies widget values back into the cache and PlayerPrefs when it closes.
 */
using UnityEngine;

public class CLIENT_ClientSettingsScript : MonoBehaviour
{
    public CLIENT_SettingHelperIndividualScript ss_xSens;
    public float cv_xSens;

    public CLIENT_SettingHelperIndividualScript ss_ySens;
    public float cv_ySens;

    public bool cv_hitMarkersEnabled;

    public void ChangeSettings(string characterName, float value)
    {
        PlayerPrefs.SetFloat(characterName, value);
    }
    // Start is called before the first frame update
    void Start()
    {
        cv_xSens = f_getValue("xSens");
        cv_ySens = f_getValue("ySens");
    }

    public void LoadSettings()
    {
        ss_xSens.setValue(cv_xSens);
        ss_ySens.setValue(cv_ySens);
    }

    public void SaveSettings()
    {
        cv_xSens = ss_xSens.Value;
        cv_ySens = ss_ySens.Value;

        PlayerPrefs.SetFloat("xSens", cv_xSens); 
        PlayerPrefs.SetFloat("ySens", cv_ySens); 
    }

    public float f_getValue(string symbol)
    {
        // GetFloat returns 0 for a missing key, so 0 counts as unset. A stored 0 is also replaced
        // by 1, which means the first launch starts at sensitivity 1.
        if (PlayerPrefs.GetFloat(symbol) == 0)
        {
            Debug.LogWarning("No saved value found for cv_" + symbol + "! You may safely ignore this warning if this is your first time launching the game since downloading it or after downloading an update");
            PlayerPrefs.SetFloat(symbol, 1);
        }
        return PlayerPrefs.GetFloat(symbol);
    }

    public int i_getValue(string symbol)
    {
        // Integers follow the same rule: a missing key or a stored 0 becomes 1.
        if (PlayerPrefs.GetInt(symbol) == 0)
        {
            PlayerPrefs.SetInt(symbol, 1);
        }
        return PlayerPrefs.GetInt(symbol);
    }

    public string S_getValue(string symbol)
    {
        if (string.IsNullOrEmpty(PlayerPrefs.GetString(symbol)))
        {
            PlayerPrefs.SetString(symbol, "baseString");
        }
        return PlayerPrefs.GetString(symbol);
    }
}
