// Stand-in for 2D Toolkit (tk2d*, global namespace): sprites, the project's text mesh (with its textKey/textKeySheet
// localisation hook), UI items with their events, toggles, scrollbars, text input, progress bar, layout, camera.
// Only the members the project calls. Nothing is drawn: sprites keep their sprite name, colour and scale, text meshes their
// text. In the blank scene a control is wired to the tk2dUIItem of its own object. tk2dUIItem.SimulateClick (not 2D Toolkit
// API) is what the host calls for a typed click.
using System;
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
	private static tk2dSpriteCollectionData blank;

	// The collection a sprite has where the scene gave it none: it holds every sprite name asked for. It is in no scene.
	internal static tk2dSpriteCollectionData Blank
	{
		get
		{
			if (blank == null)
			{
				GameObject holder = new GameObject("Blank");
				holder.transform.Detach();
				blank = holder.AddComponent<tk2dSpriteCollectionData>();
			}
			return blank;
		}
	}
}

public class tk2dSpriteDefinition
{
	public string name;
}

public abstract class tk2dBaseSprite : MonoBehaviour
{
	[SerializeField]
	private tk2dSpriteCollectionData collection;
	[SerializeField]
	private string spriteName = string.Empty;
	[SerializeField]
	private Color spriteColor = Color.white;
	[SerializeField]
	private Vector3 spriteScale = Vector3.one;

	public tk2dSpriteCollectionData Collection
	{
		get { return collection ?? (collection = tk2dSpriteCollectionData.Blank); }
		set { collection = value; }
	}

	public tk2dSpriteDefinition CurrentSprite
	{
		get { return new tk2dSpriteDefinition { name = spriteName }; }
	}

	public Color color
	{
		get { return spriteColor; }
		set { spriteColor = value; }
	}

	public Vector3 scale
	{
		get { return spriteScale; }
		set { spriteScale = value; }
	}

	// A sprite has no size of its own here; sliced sprites have their dimensions.
	public Bounds GetBounds()
	{
		Vector2 size = Size;
		return new Bounds(Vector3.zero, new Vector3(size.x * spriteScale.x, size.y * spriteScale.y, 0f));
	}

	internal virtual Vector2 Size
	{
		get { return Vector2.zero; }
	}

	public bool SetSprite(string spriteName)
	{
		this.spriteName = spriteName;
		return true;
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dClippedSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions;

	internal override Vector2 Size
	{
		get { return dimensions; }
	}
}

public class tk2dSpriteAnimationClip
{
	public string name;
}

// Clips have no frames here: a clip that is played ends on the animator's next Update, which calls AnimationCompleted.
public class tk2dSpriteAnimator : MonoBehaviour
{
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
	private tk2dSpriteAnimationClip playing;

	public void Play(string name)
	{
		playing = new tk2dSpriteAnimationClip { name = name };
	}

	private void Update()
	{
		if (playing != null)
		{
			tk2dSpriteAnimationClip clip = playing;
			playing = null;
			if (AnimationCompleted != null)
			{
				AnimationCompleted(this, clip);
			}
		}
	}
}

public class tk2dTextMesh : MonoBehaviour
{
	// The size of a glyph of the (unknown) font at scale 1, for estimating bounds.
	private const float GlyphWidth = 16f;
	private const float LineHeight = 32f;

	[SerializeField]
	private string textValue = string.Empty;
	[SerializeField]
	private Color textColor = Color.white;
	[SerializeField]
	private Vector3 textScale = Vector3.one;
	[SerializeField]
	private float spacing;
	[SerializeField]
	private string key;
	[SerializeField]
	private string keySheet;

	public string text
	{
		get { return textValue; }
		set { textValue = value ?? string.Empty; }
	}

	public Color color
	{
		get { return textColor; }
		set { textColor = value; }
	}

	public Vector3 scale
	{
		get { return textScale; }
		set { textScale = value; }
	}

	public float Spacing
	{
		get { return spacing; }
		set { spacing = value; }
	}

	// The project's localisation hook: the text is the key's entry in the sheet.
	public string textKey
	{
		get { return key; }
		set
		{
			key = value;
			text = Language.Get(key, keySheet);
		}
	}

	public string textKeySheet
	{
		get { return keySheet; }
		set
		{
			keySheet = value;
			if (key != null)
			{
				text = Language.Get(key, keySheet);
			}
		}
	}

	public void Commit()
	{
	}

	// An estimate from the text: the longest line's glyphs by the number of lines, at the mesh's scale.
	public Bounds GetEstimatedMeshBoundsForString(string str)
	{
		string[] lines = (str ?? string.Empty).Split('\n');
		int longest = 0;
		foreach (string line in lines)
		{
			longest = Math.Max(longest, line.Length);
		}
		float width = Math.Max(0f, longest * (GlyphWidth + spacing) - spacing) * textScale.x;
		float height = lines.Length * LineHeight * textScale.y;
		return new Bounds(new Vector3(width / 2f, -height / 2f, 0f), new Vector3(width, height, 0f));
	}
}

public class tk2dUIItem : MonoBehaviour
{
	private bool pressed;

	// A button wired in a scene file: a click sends this message to the target (Instantiate copies both, as a prefab keeps them).
	public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName = string.Empty;

	public event Action OnClick;
	public event Action<tk2dUIItem> OnClickUIItem;
	public event Action OnDown;
	public event Action OnUp;
	public event Action OnRelease;
	public event Action OnHoverOver;
	public event Action<tk2dUIItem> OnHoverOverUIItem;
	public event Action<tk2dUIItem> OnHoverOutUIItem;

	public bool IsPressed
	{
		get { return pressed; }
	}

	// A press and release on the item, as a touch would make it: OnDown, then OnUp, OnClick, OnClickUIItem, the message and OnRelease.
	// An item on an inactive object, or whose collider is disabled, cannot be touched: then nothing happens and false is returned.
	public bool SimulateClick()
	{
		Collider collider = (Collider)gameObject.FindComponent(typeof(Collider));
		if (!IsLive() || (collider != null && !collider.enabled))
		{
			return false;
		}
		pressed = true;
		tk2dUIManager.Instance.PressedUIItem = this;
		if (OnDown != null)
		{
			OnDown();
		}
		pressed = false;
		bool cancelled = tk2dUIManager.Instance.PressedUIItem != this;
		tk2dUIManager.Instance.PressedUIItem = null;
		if (OnUp != null)
		{
			OnUp();
		}
		if (!cancelled)
		{
			if (OnClick != null)
			{
				OnClick();
			}
			if (OnClickUIItem != null)
			{
				OnClickUIItem(this);
			}
			if (sendMessageTarget != null && SendMessageOnClickMethodName.Length > 0)
			{
				sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this, SendMessageOptions.RequireReceiver);
			}
		}
		if (OnRelease != null)
		{
			OnRelease();
		}
		return true;
	}
}

public class tk2dUIManager : MonoBehaviour
{
	private static tk2dUIManager instance;

	public tk2dUIItem PressedUIItem { get; set; }

	public static tk2dUIManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = GameObject.Find("tk2dUIManager").GetComponent<tk2dUIManager>();
			}
			return instance;
		}
	}

	public static tk2dUIManager Instance__NoCreate
	{
		get { return instance; }
	}

	internal override void Attached()
	{
		if (instance == null)
		{
			instance = this;
		}
	}
}

public class tk2dUIBaseItemControl : MonoBehaviour
{
	public tk2dUIItem uiItem;

	public static void ChangeGameObjectActiveState(GameObject go, bool isActive)
	{
		go.SetActive(isActive);
	}

	internal override void Attached()
	{
		uiItem = gameObject.GetComponent<tk2dUIItem>();
	}
}

// A click on its item turns it over.
public class tk2dUIToggleButton : tk2dUIBaseItemControl
{
	[SerializeField]
	private bool isOn;

	public bool IsOn
	{
		get { return isOn; }
		set { isOn = value; }
	}

	internal override void Attached()
	{
		base.Attached();
		uiItem.OnClick += () => IsOn = !IsOn;
	}
}

public class tk2dUIToggleControl : tk2dUIToggleButton
{
}

public class tk2dUIProgressBar : MonoBehaviour
{
	public tk2dClippedSprite clippedSpriteBar;
	[SerializeField]
	private float percent;

	public float Value
	{
		get { return percent; }
		set { percent = Mathf.Clamp(value, 0f, 1f); }
	}

	internal override void Attached()
	{
		clippedSpriteBar = gameObject.GetComponentInChildren<tk2dClippedSprite>();
	}
}

public class tk2dUIScrollbar : MonoBehaviour
{
	[SerializeField]
	private float percent;

	public event Action<tk2dUIScrollbar> OnScroll;

	public float Value
	{
		get { return percent; }
		set
		{
			float clamped = Mathf.Clamp(value, 0f, 1f);
			if (clamped != percent)
			{
				percent = clamped;
				if (OnScroll != null)
				{
					OnScroll(this);
				}
			}
		}
	}

	public void SetScrollPercentWithoutEvent(float newScrollPercent)
	{
		percent = Mathf.Clamp(newScrollPercent, 0f, 1f);
	}
}

public class tk2dUITextInput : MonoBehaviour
{
	public string emptyDisplayText;
	[SerializeField]
	private string text = string.Empty;

	// Raised when the text is set, as typing does.
	public event Action<tk2dUITextInput> OnTextChange;

	public string Text
	{
		get { return text; }
		set
		{
			text = value ?? string.Empty;
			if (OnTextChange != null)
			{
				OnTextChange(this);
			}
		}
	}
}

public class tk2dUILayout : MonoBehaviour
{
}

// Holds no content here: its inner size is nothing.
public abstract class tk2dUILayoutContainer : tk2dUILayout
{
	public event Action OnChangeContent;

	public Vector2 GetInnerSize()
	{
		return Vector2.zero;
	}
}

public static class tk2dUITime
{
	// UI time does not follow Time.timeScale.
	public static float deltaTime
	{
		get { return Engine.FrameTime; }
	}
}

public class tk2dSystem : ScriptableObject
{
	public static string CurrentPlatform { get; set; } = string.Empty;
}

// The scene's camera: a 1920 x 1080 screen, one unit a pixel, centred on the origin.
public class tk2dCamera : MonoBehaviour
{
	private static tk2dCamera instance;

	public static tk2dCamera Instance
	{
		get
		{
			if (instance == null)
			{
				instance = GameObject.Find("tk2dCamera").GetComponent<tk2dCamera>();
			}
			return instance;
		}
	}

	public Rect ScreenExtents
	{
		get { return new Rect(-960f, -540f, 1920f, 1080f); }
	}

	internal override void Attached()
	{
		if (instance == null)
		{
			instance = this;
		}
	}
}

public class tk2dCameraAnchor : MonoBehaviour
{
	public Camera AnchorCamera { get; set; }
}
