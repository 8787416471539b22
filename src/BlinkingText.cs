/*
 * Makes a Text blink by changing only its alpha over time.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlinkingText:MonoBehaviour
{
	public float cycleTime = 1;
	public Text text;
	private float lifeTime;
	private Color color;

	void Start()
	{
		text = GetComponent<Text>();
		color = text.color;
	}

	// Update is called once per frame
	void Update()
	{
		lifeTime += Time.deltaTime;
		// Maps sine's -1..1 range to alpha 0..1; with cycleTime 1, alpha peaks at 0.25 s.
		float alpha = Mathf.Sin(lifeTime / cycleTime * 2 * Mathf.PI) * 0.5f + 0.5f;
		text.color = new Color(color.r,color.g,color.b,alpha);
	}
}
