using UnityEngine;

public class Paddle_script : MonoBehaviour
{
    public Boundary boundary;
    public float paddleSpeed;
    private Rigidbody2D rb2D;

    // Start is called before the first frame update
    void Start()
    {
        rb2D = GetComponent<Rigidbody2D>();
    }

    // Update is called once per frame
    void Update()
    {
        float moveX = Input.GetAxis("Horizontal");
        Vector2 moveForce = new Vector2(moveX, 0.0f);
        // Velocity comes straight from the axis, so releasing input stops the paddle at once.
        rb2D.velocity = moveForce * paddleSpeed;

        // Clamped after physics each frame, which also pins the paddle to y = -4.
        rb2D.position = new Vector2(Mathf.Clamp(rb2D.position.x, boundary.xMin, boundary.xMax), -4);
    }
}
