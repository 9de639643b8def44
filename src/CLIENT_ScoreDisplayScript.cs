/*
 * Holds an id and the TextMeshPro text a score counter writes to.
 */
using UnityEngine;
using TMPro;

public class CLIENT_ScoreDisplayScript : MonoBehaviour
{
    public int id;
    public TextMeshProUGUI counterText;
}
