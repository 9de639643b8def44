/*
 * Unity calls OnEnable each time this canvas becomes active; the handler runs no statements.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class CLIENT_gameOverCanvas : MonoBehaviour
{


    private void OnEnable()
    {

    }
    
}
