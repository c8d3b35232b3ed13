/*
 * Pulses the object's scale around its starting scale. When it has an Image or Text, it also fades
 * that component's alpha on a separate sine wave.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScalePulse : MonoBehaviour 
{
    public float amount;
    public float alpha;
    public float alphaSpeed;
    public float alphaOffset;

    Image _image;
    Text _text;

    Color _color;

    Vector3 originalScale;

    void Start()
    {
        originalScale = transform.localScale;

        _image = this.GetComponent<Image>();
        _text = this.GetComponent<Text>();

        if (_image)
        {
            _color = _image.color;
        }

        if (_text)
        {
            _color = _text.color;
        }
    }

	// Update is called once per frame
	void Update ()
    {
        // The scale factor is 1 plus sin(5t)/(2π) times amount. Example: an amount of 1 swings the
        // scale by about ±0.159.
        float finalScale = 1.0f + Mathf.Sin(Time.time * 5.0f) / (2.0f * Mathf.PI) * amount;
        transform.localScale = originalScale * finalScale;

        if (_image || _text)
        {
            // Alpha is 1 minus |sin| times alpha, so an alpha of 0.5 varies between 0.5 and 1. The
            // RGB values come from Start, and Text overrides Image if the object has both.
            _color.a = 1.0f - Mathf.Abs(Mathf.Sin(Time.time * alphaSpeed + alphaOffset) * alpha);

            if (_image)
            {
                _image.color = _color;
            }
            if (_text)
            {
                _text.color = _color;
            }
        }
    }
}
