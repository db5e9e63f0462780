/*
 * Types a localized message into a label one character at a time while keeping its markup tags
 * balanced, then holds it on screen and hides it. A state machine driven each frame moves from
 * idle to play to delay to hide and back to idle. The public play methods store the new message
 * and its parsed tags, and ExeIdle starts any stored message once the game scene is playable.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class Monologue : SmBehaviour
{
	[SerializeField] [Child("Label")] private KuiComponent mLabel;
	[SerializeField] [Child("Label/Text")] private TextMeshProUGUI mLabelText;

	private const float cLogTimePerChar = 0.04f;
	private const float cLogTimePerCharUsEn = 0.02f;
	private const float cLogTimePerCharFr = 0.02f;

	private const string cKeyWordColor = "FFB860";

	private float mTimePlaying;
	/// <summary>
	/// Each entry pairs a position in the plain text with the tag string that sits there, as
	/// produced by KuuStr.ParseHtmlMarkup.
	/// </summary>
	private List<KeyValuePair<int, string>> mMarkupTags = new List<KeyValuePair<int, string>>();
	private string mShowMessage = string.Empty;
	private string mMarkupMessage = string.Empty;
	/// <summary>
	/// Minus one never equals a clamped count, so the first ExePlay frame always redraws, even for
	/// an empty message.
	/// </summary>
	private int mShowCharacterCount = -1;

	public override bool InitCache()
	{
		base.InitCache();
		return true;
	}

	private void Awake()
	{
		mLabel.gameObject.SetActive(true);
		Sm.Set(this, ExeIdle);
	}

	private void Update()
	{
		Sm.Update(this);
	}

	private void ExeIdle()
	{
		if(SingletonMonoBehaviour<GameScene>.Instance.IsPlayable())
		{
			if(!string.IsNullOrEmpty(mMarkupMessage))
			{
				PlayMessage();   
			}
		}
	}

	private void ExePlay()
	{
		mTimePlaying += KuuTime.Dt;

		float time_per_char = cLogTimePerChar;
		if (Global.gi().saveData.IsCurrentLanguage(eLanguage.us_en)) time_per_char = cLogTimePerCharUsEn;
		else if(Global.gi().saveData.IsCurrentLanguage(eLanguage.fr)) time_per_char = cLogTimePerCharFr;
		// For example, after 0.5 seconds at 0.04 seconds per character, 12 characters show;
		// English and French type twice as fast.
		int show_chara_count = Mathf.Clamp((int)(mTimePlaying / time_per_char), 0, mShowMessage.Length);

		if(show_chara_count != mShowCharacterCount)
		{
			// Only tags at or before the typed length are emitted, so a tag whose opening has been
			// reached shows even before any of its text does.
			List<KeyValuePair<int, string>> use_tags = mMarkupTags
			                                           .Where(x => x.Key <= show_chara_count)
			                                           .ToList();

			List<string> cur_open_tag = new List<string>();

			string show_message = "";
			int prev_end = 0;
			foreach (KeyValuePair<int,string> tag in use_tags)
			{
				string org_tag_str = tag.Value;

				string tag_name = default;
				bool is_end_tag = default;
				KuuStr.ParseHtmlTag(ref tag_name, ref is_end_tag, org_tag_str);

				if(is_end_tag)
				{
					if(cur_open_tag.Count > 0)
					{
						string last_tag_name = cur_open_tag[cur_open_tag.Count - 1];

						if(last_tag_name == tag_name)
						{
							cur_open_tag.RemoveAt(cur_open_tag.Count - 1);
						}
						else
						{
							Debug.LogError("閉じタグ[" + org_tag_str + "]が最後の開きタグ[" + last_tag_name + "]と一致しません");
						}
					}
				}
				else
				{
					cur_open_tag.Add(tag_name);
				}
				
				// The plain text between the previous tag and this one is copied first, then the
				// tag, with the kw tag expanded into a coloured bold run.
				show_message += mShowMessage.Substring(prev_end, tag.Key - prev_end);
				show_message += CalcInsertTag(org_tag_str, tag_name, is_end_tag);

				prev_end = tag.Key;
			}

			show_message += mShowMessage.Substring(prev_end, show_chara_count - prev_end);

			// Closing still-open tags in reverse order keeps the partial string balanced, so a
			// half-typed keyword shows as coloured without its end tag having been reached.
			if(cur_open_tag.Count > 0)
			{
				for(int i = cur_open_tag.Count - 1; i >= 0; i--)
				{
					show_message += CalcInsertEndTag(cur_open_tag[i]);
				}
			}

			mLabelText.text = show_message;
			mShowCharacterCount = show_chara_count;
		}

		if(mShowMessage.Length == mShowCharacterCount)
		{
			Sm.Set(this, ExeDelay);
		}
	}

	private void ExeHide()
	{
		if(mLabel.IsHideAndStable())
		{
			Sm.Set(this, ExeIdle);
		}
	}

	private string CalcInsertTag(string tag_str, string tag_name, bool is_end_tag)
	{
		if(tag_name == "kw")
		{
			if(is_end_tag)
			{
				return "</b></color>";
			}
			else
			{
				return "<color=#" + cKeyWordColor + "><b>";
			}
		}

		return tag_str;
	}

	private string CalcInsertEndTag(string tag_name)
	{
		if(tag_name == "kw")
		{
			return "</b></color>";
		}
		else
		{
			return KuuStr.ToEndTag(tag_name);
		}
	}

	private void ExeDelay()
	{
		// Holding time is one tenth of a second per character, clamped to 5 to 10 seconds; 30
		// characters give 3, raised to 5, and 80 give 8.
		if(Sm.IsGrEqTime(this, Mathf.Clamp(mShowMessage.Length * 0.1f, 5.0f, 10.0f)))
		{
			Hide();
		}
	}

	public void PlayTextCollectObj(ICollectObj collect_obj)
	{
		string level_name = GlobalReference.gi().CalcLevelNameByCollectObj(collect_obj.GetCollectObjId());
		string problem_key = CollectionPanel.CalcCollectObjDescriptionKey(level_name, collect_obj.GetCollectObjId());
		string markup_message = MyLocalize.Get("MainMessage", problem_key);
		
		if(TryPushMessageIfNotSame(markup_message))
		{
			// A new message restarts at once only while one is already playing or holding;
			// otherwise ExeIdle starts it later, which also covers a hide still in progress.
			if(Sm.IsStateAny(this, ExePlay, ExeDelay) && SingletonMonoBehaviour<GameScene>.Instance.IsPlayable())
			{
				PlayMessage();
			}
		}
	}

	public void PlayTextByKey(string message_prefix, string key)
	{
		string problem_key = message_prefix + "/" + key;
		string markup_message = MyLocalize.Get("MainMessage", problem_key);

		if(TryPushMessageIfNotSame(markup_message))
		{
			// Unlike PlayTextCollectObj, this starts playback regardless of the current state or
			// whether the scene is playable.
			PlayMessage();
		}
	}
	
	public void PlayTextByKeyIfIdle(string message_prefix, string key)
	{
		if(!Sm.IsState(this, ExeIdle))
		{
			return;
		}
		
		PlayTextByKey(message_prefix, key);
	}

	public bool IsIdle()
	{
		return Sm.IsState(this, ExeIdle);
	}

	private void PlayMessage()
	{
		mTimePlaying = 0.0f;
		mShowCharacterCount = -1;
		mLabelText.text = "";
		
		mLabel.Show();
		Sm.Set(this, ExePlay);
	}

	public void Hide()
	{
		mLabel.Hide();
		mShowMessage = "";
		mMarkupMessage = "";
		mMarkupTags.Clear();
		Sm.Set(this, ExeHide);
	}

	private bool TryPushMessageIfNotSame(string markup_message)
	{
		Kui.TryFillDelimeterLabelMessage(ref markup_message, mLabelText);

		// Pushing the message already stored does nothing and returns false; because Hide clears
		// the stored message, the same text can play again after a hide.
		if(mMarkupMessage != markup_message)
		{
			ApplyMessageAndMarkup(markup_message);
			return true;
		}
		
		return false;
	}

	private void ApplyMessageAndMarkup(string message)
	{
		mMarkupMessage = message;
		KuuStr.ParseHtmlMarkup(ref mShowMessage, ref mMarkupTags, message);
	}
}
