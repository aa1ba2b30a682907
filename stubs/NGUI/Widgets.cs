// Stand-in for the NGUI library: UIRect, widgets, labels, 2D sprites and panels; nothing is drawn.
using System;
using UnityEngine;

/// <summary>The base of widgets and panels: a rectangle on the UI.</summary>
public abstract class UIRect : MonoBehaviour
{
	public Transform cachedTransform { get { return transform; } }
	public GameObject cachedGameObject { get { return gameObject; } }

	/// <summary>The nearest rectangle above this one in the hierarchy, or null.</summary>
	public UIRect parent
	{
		get
		{
			for(Transform t = transform.parent; t != null; t = t.parent)
			{
				UIRect rect = t.GetComponent<UIRect>();
				if(rect != null)
					return rect;
			}
			return null;
		}
	}
}

/// <summary>A rectangle with a size in pixels, a colour (its alpha too), a pivot and a material.</summary>
public class UIWidget : UIRect
{
	public enum Pivot { Center, BottomRight }

	[SerializeField] Color mColor = Color.white;
	[SerializeField] int mWidth = 100;
	[SerializeField] int mHeight = 100;
	[SerializeField] Pivot mPivot = Pivot.Center;
	[SerializeField] Material mMaterial;

	public Color color { get { return mColor; } set { mColor = value; } }
	public int width { get { return mWidth; } set { mWidth = value; } }
	public int height { get { return mHeight; } set { mHeight = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public Material material { get { return mMaterial; } set { mMaterial = value; } }

	/// <summary>The widget's alpha is its colour's; TweenAlpha fades it.</summary>
	internal float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}
}

/// <summary>
/// A text. The game's copy of NGUI gives each label a UILocalize (its <see cref="localize"/>) whose
/// key <see cref="Localize"/> turns into the text.
/// </summary>
public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[NonSerialized] UILocalize mLocalize;

	public string text { get { return mText; } set { mText = value ?? ""; } }

	/// <summary>The label's UILocalize on its object, added when it has none.</summary>
	public UILocalize localize
	{
		get
		{
			if(mLocalize == null)
			{
				mLocalize = GetComponent<UILocalize>();
				if(mLocalize == null)
					mLocalize = gameObject.AddComponent<UILocalize>();
			}
			return mLocalize;
		}
	}

	/// <summary>Sets the text to the localized text of the key, the template before any formatting.</summary>
	public void Localize()
	{
		localize.Localize();
	}
}

/// <summary>A widget that shows a Unity sprite.</summary>
public class UI2DSprite : UIWidget
{
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D { get { return mSprite; } set { mSprite = value; } }
}

/// <summary>A panel: its alpha (0 to 1) applies to the widgets under it.</summary>
public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;

	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	/// <summary>NGUI rebuilds the panel's draw calls here; nothing is drawn, so nothing is rebuilt.</summary>
	public void Refresh()
	{
	}

	/// <summary>NGUI recomputes the clipping of the panel's widgets here; nothing is clipped.</summary>
	public void InvalidateClipping()
	{
	}
}
