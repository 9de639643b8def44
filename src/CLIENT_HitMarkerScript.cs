/*
 * Draws a four-piece hit marker that jumps outward and fades. TriggerHitMarkerBasic pushes the
 * pieces out at full opacity, FixedUpdate pulls them back and fades them, and Update places each
 * piece and applies the alpha.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CLIENT_HitMarkerScript : MonoBehaviour
{
    public List<Transform> backwardsHitMarkerTransform = new List<Transform> { };
    
    [SerializeField] private List<Image> _backwardsHitMarkerImage = new List<Image> { };

    public float currentOpacity;

    public float currentPosition = 2;
    public float maximumPosition = 16;


    public static CLIENT_HitMarkerScript Instance;

    private void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        _backwardsHitMarkerImage.Add(backwardsHitMarkerTransform[0].gameObject.GetComponent<Image>());

        // Clones the piece at index 0 three times, rotated -90, -180 and -270 degrees, giving four
        // pieces and four images.
        for (int i = 0; i < 3; i++)
        {
            backwardsHitMarkerTransform.Add(Instantiate(backwardsHitMarkerTransform[0], transform).transform);

            _backwardsHitMarkerImage.Add(backwardsHitMarkerTransform[i + 1].gameObject.GetComponent<Image>());          
            backwardsHitMarkerTransform[i + 1].transform.eulerAngles = new Vector3(0, 0, -90 * (i + 1));
        }
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < 4; i++)
        {
            // For i = 0..3 this gives the quadrant signs (1,1), (1,-1), (-1,-1), (-1,1), which run
            // clockwise to match the clone rotations.
            Vector2 direction = new Vector2((i < 2 ? 1 : -1),((i == 1 || i == 2) ? -1 : 1));

            backwardsHitMarkerTransform[i].localPosition = new Vector3(currentPosition * direction.x, currentPosition * direction.y);
            _backwardsHitMarkerImage[i].color = new Color(1, 1, 1, currentOpacity);
        }

        if (Input.GetKeyDown("p"))
        {
            TriggerHitMarkerBasic();
        }
    }

    private void FixedUpdate()
    {
        currentPosition *= 0.95f;

        // From 16, one step gives 16*0.95-0.03 = 15.17. The clamp holds the value within 2..16,
        // and the alpha starts falling by 0.025 per step only once it is below 4.
        currentPosition = Mathf.Clamp(currentPosition - 0.03f, 2, maximumPosition);

        if (currentPosition < 4)
        {
            currentOpacity -= 0.025f;
        }
    }

    public void TriggerHitMarkerBasic()
    {
        // Moves halfway to the maximum: from 2 it goes to 9, and a second hit takes it to 12.5.
        currentPosition += (maximumPosition - currentPosition)/2;
        currentOpacity = 1;
    }
}
