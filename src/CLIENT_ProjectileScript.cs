using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;


public class CLIENT_ProjectileScript : MonoBehaviour
{


    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
