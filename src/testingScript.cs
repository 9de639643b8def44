/*
 * Logs a fixed message on every physics step; Start and Update are empty.
 */
using UnityEngine;

public class testingScript : MonoBehaviour
{
    // Start is called once before the first execution of Update after the MonoBehaviour is created

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void FixedUpdate()
    {
        print("abababababalaba");
    }
}
