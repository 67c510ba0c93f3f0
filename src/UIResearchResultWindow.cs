/*
 * Shows the result of a finished research: the unlocked recipe icons, an unlock-function text and
 * a conclusion text in a window that grows open, fades its content in, and shrinks away again.
 * SetTechId lays out the content, computes a target height and opens the window. _OnUpdate then
 * animates the current height toward windowHeight each frame, and FadeOut or the Return key sets
 * that target to zero. When a shown tech is replaced or the window closes, the game scenario is
 * notified through NotifyTechResult.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
public class UIResearchResultWindow : ManualBehaviour
		{
		/// <summary>
		/// True only once the content has fully faded in, so FadeOut and the Return key do nothing
		/// during the opening animation.
		/// </summary>
		public bool ready
				{
				get
						{
						return this.contentGroup.alpha == 1f;
						}
				}

		[SerializeField]
		private RectTransform windowTrans;

		[SerializeField]
		private Image[] itemIcons;

		[SerializeField]
		private UIButton[] itemButtons;

		[SerializeField]
		private Text functionText;

		[SerializeField]
		private Text conclusionText;

		[SerializeField]
		private Button closeButton;

		[SerializeField]
		private CanvasGroup contentGroup;

		public GameHistoryData history;

		public GameData gameData;

		private int techId;

		private TechProto techProto;

		private StringBuilder sb;

		private float currentHeight;

		private float windowHeight;

		private float time;

		public void SetTechId(int _techId)
				{
				// If a result is already on screen, the scenario is told about it before it is
				// replaced, so a tech shown and then overwritten is still reported.
				if (this.active && this.techId > 0)
						{
						GameMain.gameScenario.NotifyTechResult(this.techId);
						}
				this.techId = _techId;
				this.techProto = LDB.techs.Select(this.techId);
				if (this.techProto != null)
						{
						RecipeProto[] array = this.techProto.unlockRecipeArray;
						// Icon count is capped by the number of icon slots; itemButtons is indexed
						// in parallel with itemIcons.
						int num = (this.itemIcons.Length < array.Length) ? this.itemIcons.Length : array.Length;
						for (int i = 0; i < this.itemIcons.Length; i++)
								{
								if (i < num)
										{
										this.itemIcons[i].gameObject.SetActive(true);
										this.itemIcons[i].sprite = array[i].iconSprite;
										// Explicit recipes are tipped as the negative recipe ID;
										// others use the recipe's first result item.
										this.itemButtons[i].tips.itemId = (array[i].Explicit ? -array[i].ID : array[i].Results[0]);
										// Icons are centred 90 units apart; for 3 icons, x = -90,
										// 0, 90, and a single icon sits at 0.
										float num2 = (float)(num - 1) * -45f + 90f * (float)i;
										this.itemIcons[i].rectTransform.anchoredPosition = new Vector2(num2, 0f);
										}
								else
										{
										this.itemIcons[i].gameObject.SetActive(false);
										this.itemIcons[i].sprite = null;
										this.itemButtons[i].tips.itemId = 0;
										}
								}
						// num3 accumulates the content height from the top: 90 for the icon row if
						// any recipes exist, then each non-empty text's preferred height plus 5,
						// then 110. Example: icons, a 40-high function text and an empty
						// conclusion give 90+40+5+110 = 245.
						int num3 = (array.Length > 0) ? 90 : 0;
						string text = this.techProto.UnlockFunctionText(this.sb);
						this.functionText.text = text;
						this.functionText.rectTransform.anchoredPosition = new Vector2(0f, (float)(-(float)num3));
						if (!string.IsNullOrEmpty(text))
								{
								num3 += (int)this.functionText.preferredHeight;
								num3 += 5;
								}
						this.conclusionText.rectTransform.anchoredPosition = new Vector2(0f, (float)(-(float)num3));
						this.conclusionText.text = this.techProto.conclusion;
						if (!string.IsNullOrEmpty(this.techProto.conclusion))
								{
								num3 += (int)this.conclusionText.preferredHeight;
								num3 += 5;
								}
						num3 += 110;
						this.windowHeight = (float)num3;
						// The window starts at zero height; _OnUpdate grows it toward
						// windowHeight.
						this.windowTrans.sizeDelta = new Vector2(400f, 0f);
						this._Open();
						}
				else
						{
						// Unknown tech: everything is cleared and the window is not opened.
						for (int j = 0; j < this.itemIcons.Length; j++)
								{
								this.itemIcons[j].gameObject.SetActive(false);
								}
						this.functionText.text = string.Empty;
						this.conclusionText.text = string.Empty;
						this.techId = 0;
						this.techProto = null;
						this.windowHeight = 0f;
						}
				}

		protected override void _OnCreate()
				{
				this.sb = new StringBuilder("         ", 16);
				}

		protected override void _OnDestroy()
				{
				}

		protected override bool _OnInit()
				{
				this.gameData = (this.data as GameData);
				this.history = this.gameData.history;
				return true;
				}

		protected override void _OnFree()
				{
				this.gameData = null;
				this.history = null;
				}

		public void FadeOut()
				{
				if (this.ready)
						{
						this.windowHeight = 0f;
						// Dropping alpha just below 1 makes ready false, which stops repeated
						// fade-outs, and lets _OnUpdate's closing branch fade the content out.
						this.contentGroup.alpha = 0.999f;
						}
				}

		protected override void _OnOpen()
				{
				this.currentHeight = 0f;
				this.time = 0f;
				this.contentGroup.alpha = 0f;
				this.contentGroup.interactable = false;
				this.contentGroup.blocksRaycasts = false;
				}

		protected override void _OnClose()
				{
				if (this.techId > 0 && GameMain.gameScenario != null)
						{
						GameMain.gameScenario.NotifyTechResult(this.techId);
						}
				for (int i = 0; i < this.itemIcons.Length; i++)
						{
						this.itemIcons[i].gameObject.SetActive(false);
						}
				this.functionText.text = string.Empty;
				this.conclusionText.text = string.Empty;
				this.techId = 0;
				this.techProto = null;
				this.currentHeight = 0f;
				this.windowHeight = 0f;
				this.time = 0f;
				this.contentGroup.interactable = false;
				this.contentGroup.blocksRaycasts = false;
				}

		protected override void _OnUpdate()
				{
				this.time += Time.deltaTime;
				if (this.ready && Input.GetKeyDown(KeyCode.Return))
						{
						this.FadeOut();
						}
				// Within 2 units the height snaps to its target; a zero target at that point
				// finishes the close.
				if (Mathf.Abs(this.currentHeight - this.windowHeight) < 2f)
						{
						this.currentHeight = this.windowHeight;
						if (this.windowHeight == 0f)
								{
								this._Close();
								}
						}
				else if (this.windowHeight == 0f)
						{
						if (this.contentGroup.alpha > 0f)
								{
								// Closing runs in order: first the content fades at 5 per second,
								// then the height shrinks 25% of the remaining gap per frame.
								this.contentGroup.alpha -= Time.deltaTime * 5f;
								}
						else
								{
								this.currentHeight = Mathf.Lerp(this.currentHeight, this.windowHeight, 0.25f);
								}
						}
				else if (this.time > 1.5f)
						{
						this.currentHeight = Mathf.Lerp(this.currentHeight, this.windowHeight, 0.25f);
						}
				// Content fades in at 3 per second once the height is within 60 of its target, and
				// becomes clickable only at alpha exactly 1.
				if (this.windowHeight > 0f && this.currentHeight > this.windowHeight - 60f && this.contentGroup.alpha < 1f)
						{
						this.contentGroup.alpha += Time.deltaTime * 3f;
						}
				this.windowTrans.sizeDelta = new Vector2(400f, Mathf.Round(this.currentHeight));
				this.contentGroup.interactable = (this.contentGroup.alpha == 1f);
				this.contentGroup.blocksRaycasts = (this.contentGroup.alpha == 1f);
				}
		}
