/*
 * Lays out and colours one queue slot; SetData hides the node when its slot is empty or names an
 * unknown tech.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIResearchQueueNode : MonoBehaviour
{
	public void SetData(int currentTech, int[] researchQueue, int index, double fillAmount, bool state)
	{
		int num = researchQueue[index];
		TechProto techProto = LDB.techs.Select(num);
		if (techProto == null)
		{
			num = 0;
		}
		if (num == 0)
		{
			base.gameObject.SetActive(false);
			return;
		}
		int num2;
		// While paused (currentTech 0), every node shifts one slot right so the resume button fits
		// at x = 0; for example, index 2 goes to x = 210 instead of 140.
		if (currentTech == 0)
		{
			num2 = 1;
		}
		else
		{
			num2 = 0;
		}
		int num3 = num2;
		this.trans.anchoredPosition = new Vector2((float)((index + num3) * 70), 0f);
		// The head slot gets the bg0 colour only while research is running.
		this.bgImage.color = ((index == 0 && currentTech > 0) ? this.bg0Color : this.bg1Color);
		this.progressImage.fillAmount = (float)fillAmount;
		this.progressImage.color = (state ? this.fg0Color : this.fg1Color);
		// icon2 marks the paused state; otherwise state chooses between icon0 and icon1.
		this.techIcon.color = ((currentTech == 0) ? this.icon2Color : (state ? this.icon0Color : this.icon1Color));
		this.techIcon.sprite = techProto.iconSprite;
		this.indexText.text = index.ToString();
		base.gameObject.SetActive(true);
	}

	public RectTransform trans;

	public Image bgImage;

	public Image progressImage;

	public Image techIcon;

	public Text indexText;

	public UIButton button;

	public Color bg0Color;

	public Color bg1Color;

	public Color fg0Color;

	public Color fg1Color;

	public Color icon0Color;

	public Color icon1Color;

	public Color icon2Color;
}
