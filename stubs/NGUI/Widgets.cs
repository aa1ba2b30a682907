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

	[SerializeField] Color tint = Color.white;
	[SerializeField] int pixelWidth;
	[SerializeField] int pixelHeight;
	[SerializeField] Pivot pivotPoint;
	[SerializeField] Material drawMaterial;

	public Color color { get { return tint; } set { tint = value; } }
	public int width { get { return pixelWidth; } set { pixelWidth = value; } }
	public int height { get { return pixelHeight; } set { pixelHeight = value; } }
	public Pivot pivot { get { return pivotPoint; } set { pivotPoint = value; } }
	public Material material { get { return drawMaterial; } set { drawMaterial = value; } }

	/// <summary>The widget's alpha is its colour's; TweenAlpha fades it.</summary>
	internal float alpha
	{
		get { return tint.a; }
		set { tint.a = value; }
	}
}

/// <summary>
/// A text. The game's copy of NGUI gives each label a UILocalize (its <see cref="localize"/>) whose
/// key <see cref="Localize"/> turns into the text.
/// </summary>
public class UILabel : UIWidget
{
	[SerializeField] string content = "";
	[NonSerialized] UILocalize localizer;

	public string text { get { return content; } set { content = value ?? ""; } }

	/// <summary>The label's UILocalize on its object, added when it has none.</summary>
	public UILocalize localize
	{
		get
		{
			if(localizer == null)
			{
				localizer = GetComponent<UILocalize>();
				if(localizer == null)
					localizer = gameObject.AddComponent<UILocalize>();
			}
			return localizer;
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
	[SerializeField] Sprite shownSprite;

	public Sprite sprite2D { get { return shownSprite; } set { shownSprite = value; } }
}

/// <summary>A panel: its alpha (0 to 1) applies to the widgets under it.</summary>
public class UIPanel : UIRect
{
	[SerializeField] float opacity = 1f;

	public float alpha { get { return opacity; } set { opacity = Mathf.Clamp01(value); } }

	/// <summary>NGUI rebuilds the panel's draw calls here; nothing is drawn, so nothing is rebuilt.</summary>
	public void Refresh()
	{
	}

	/// <summary>NGUI recomputes the clipping of the panel's widgets here; nothing is clipped.</summary>
	public void InvalidateClipping()
	{
	}
}
