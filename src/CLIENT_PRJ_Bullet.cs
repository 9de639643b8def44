/*
 * Draws a bullet trace as a line: UpdatePositions sets its two endpoints, and Update counts life
 * down by frame time, destroying the object at zero (0.5 seconds by default).
 */
using UnityEngine;
using FishNet.Object;
using FishNet.Connection;

public class CLIENT_PRJ_Bullet : CLIENT_ProjectileScript
{
    public LineRenderer lr;
    public Vector3 spos;
    public Vector3 epos;

    [SerializeField] public float life = 0.5f;

    public void UpdatePositions(Vector3 s, Vector3 e)
    {
        lr.SetPositions(new Vector3[2] { s, e });
    }

    public void Update()
    {
        life -= Time.deltaTime;
        if (life <= 0)
        {
            Object.Destroy(gameObject);
        }
    }
}
