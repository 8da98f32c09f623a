// Stand-in for NGUI: the widget state the scripts set, kept in serialized fields; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;
	public int depth;

	public float alpha { get { return color.a; } set { color.a = value; } }
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UISprite : UIWidget
{
	public string spriteName = "";
	public float fillAmount = 1f;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public Material material;
}

public class UIPanel : MonoBehaviour
{
	public Vector4 clipRange;
}

public class UIAnchor : MonoBehaviour
{
	public Vector2 relativeOffset;
}

public class UISlider : MonoBehaviour
{
	[SerializeField] float rawValue = 1f;

	public float value { get { return rawValue; } set { rawValue = Mathf.Clamp01(value); } }
}

// NGUI's button message: on click, sends functionName to target with the button as the argument.
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
