/*
 * Eases the GameObject's local position, local scale and SpriteRenderer color from their current
 * values toward targets over a given time. MoveTo, ScaleTo and ColorTo each save the start value,
 * reset that channel's elapsed time and raise its flag. Update then advances every flagged channel
 * by Time.deltaTime and writes an eased value. When the time runs out it writes the exact target
 * and clears the flag. The three channels are independent, so they can run together with different
 * durations and curves, and IsMotion reports whether any is still running.
 */
using UnityEngine;




// spriteスライド表示系
public class EasingSprite : MonoBehaviour
{
	/// <summary>
	/// easingの方法
	/// </summary>
	public enum EASING
	{
		/// <summary>
		/// Curve shapes used by Easing: NONE is linear, IN is quadratic and speeds up, OUT is
		/// quadratic and slows down, and INOUT speeds up over the first half and slows over the
		/// second.
		/// </summary>
		NONE,
		IN,
		OUT,
		INOUT
	}


	/// <summary>
	/// Looked up once in Awake; if the object has no SpriteRenderer, a color tween still runs its
	/// timer but changes nothing on screen.
	/// </summary>
	private SpriteRenderer spriteRenderer;
	
	// 作業エリア
	private Vector3 pos;
	private Vector3 scale;
	private Color color;
	private Vector3 posOrg;
	private Vector3 scaleOrg;
	private Color colorOrg;

	// 表示状態
	private bool fadingPos;
	private bool fadingScale;
	private bool fadingColor;

	/// <summary>
	/// Each channel keeps a target, a duration (end*), elapsed seconds (pass*) and a curve, while
	/// pos, scale and color hold the value the tween started from.
	/// </summary>
	private Vector3 targetPos;
	private Vector3 targetScale;
	private Color targetColor;
	private float endPos;
	private float endScale;
	private float endColor;
	private float passPos;
	private float passScale;
	private float passColor;
	private EASING easePos;
	private EASING easeScale;
	private EASING easeColor;

	public EasingSprite()
	{}

	// 現在位置を保存する
	public void CurrentOriginal()
	{
		posOrg = this.transform.localPosition;
		scaleOrg = this.transform.localScale;
		if (spriteRenderer != null)
		{
			colorOrg = spriteRenderer.color;
		}
		else
		{
			colorOrg = Color.white;
		}
	}

	public void SetPos(Vector3 p)
	{
		this.transform.localPosition = p;
	}
	public void SetScale(Vector3 p)
	{
		this.transform.localScale = p;
	}
	
	public void SetColor(Color p)
	{
		if (spriteRenderer != null)
		{
			spriteRenderer.color = p;
		}
	}

	/// <summary>
	/// Calling this mid-tween starts the new curve from the current position, so the motion
	/// continues from where it is rather than jumping back.
	/// </summary>
	public void MoveTo(Vector3 target, float time, EASING easing)
	{
		pos = this.transform.localPosition;
		targetPos = target;
		endPos = time;
		passPos = 0f;
		easePos = easing;
		fadingPos = true;
	}


	public void ScaleTo(Vector3 target, float time, EASING easing = EASING.NONE)
	{
		scale = this.transform.localScale;
		targetScale = target;
		endScale = time;
		passScale = 0f;
		easeScale = easing;
		fadingScale = true;
		
	}

	public void ColorTo(Color target, float time, EASING easing)
	{
		if (spriteRenderer != null)
		{
			color = spriteRenderer.color;
		}
		else
		{
			color = Color.white;
		}
		targetColor = target;
		endColor = time;
		passColor = 0f;
		easeColor = easing;
		fadingColor = true;
	}

	public bool IsMotion()
	{
		return fadingPos | fadingScale | fadingColor;
	}


	void Awake()
	{
		spriteRenderer = this.gameObject.GetComponent<SpriteRenderer>();

		CurrentOriginal();
		pos = posOrg;
		scale = scaleOrg;
		color = colorOrg;
		
		fadingPos = false;
		fadingScale = false;
		fadingColor = false;

	}

	void Update()
	{
		if (fadingPos)
		{
			// モーフィング演算
			passPos += Time.deltaTime;
			// A time of zero or less makes the first Update write the target directly, so Easing
			// is never given a zero duration from here.
			if (passPos >= endPos)
			{
				// 完全終了
				this.transform.localPosition = targetPos;
				fadingPos = false;
			}
			else
			{
				this.transform.localPosition = Easing(targetPos, pos, passPos, endPos, easePos);
			}
		}


		if (fadingScale)
		{
			// モーフィング演算
			passScale += Time.deltaTime;
			if (passScale >= endScale)
			{
				// 完全終了
				this.transform.localScale = targetScale;
				fadingScale = false;
			}
			else
			{
				this.transform.localScale = Easing(targetScale, scale, passScale, endScale, easeScale);
			}
		}

		
		if (fadingColor)
		{
			// モーフィング演算
			passColor += Time.deltaTime;
			if (passColor >= endColor)
			{
				if (spriteRenderer != null) 
				{
					spriteRenderer.color = targetColor;
				}
				fadingColor = false;
			}
			else
			{
				if (spriteRenderer != null) 
				{
					spriteRenderer.color = Easing(targetColor, color, passColor, endColor, easeColor);
				}
			}
		}
		
		
		
	}


	private Color Easing(Color target, Color start, float passtime, float endtime, EASING easing)
	{
		Color col = new Color();
		col.r = Easing(target.r, start.r, passtime, endtime, easing);
		col.g = Easing(target.g, start.g, passtime, endtime, easing);
		col.b = Easing(target.b, start.b, passtime, endtime, easing);
		col.a = Easing(target.a, start.a, passtime, endtime, easing);
		return col;
	}
	

	private Vector3 Easing(Vector3 target, Vector3 start, float passtime, float endtime, EASING easing)
	{
		Vector3 v = new Vector3();
		v.x = Easing(target.x, start.x, passtime, endtime, easing);
		v.y = Easing(target.y, start.y, passtime, endtime, easing);
		v.z = Easing(target.z, start.z, passtime, endtime, easing);
		return v;
	}

	/// <summary>
	/// Here t runs from 0 to just under 1. For example, with start 0, target 10 and t 0.5, NONE and
	/// INOUT give 5, IN gives 2.5 and OUT gives 7.5.
	/// </summary>
	private float Easing(float target, float start, float passtime, float endtime, EASING easing)
	{
		float x = 0.0f;
		float diff = target - start;
		float t = passtime / endtime;
		switch (easing)
		{
			case EASING.NONE:
				x = Mathf.Lerp(start, target, t);
				break;
			case EASING.IN:
				x = diff * t * t + start;
				break;
			case EASING.OUT:
				x = -diff * t * (t - 2.0f) + start;
				break;
			case EASING.INOUT:
				// Doubling t lets each half run 0 to 1; at the midpoint both branches give start
				// plus half the difference.
				t *= 2.0f;
				if (t < 1.0f)
				{
					x = diff * 0.5f * t * t + start;
				}
				else
				{
					t = t - 1.0f;
					x = -diff * 0.5f * (t * (t-2.0f) - 1.0f) + start;
				}
				break;
		}
		return x;
	}

}
