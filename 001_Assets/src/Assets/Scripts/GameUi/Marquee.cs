using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Shows text messages across the screen one at a time; each has an id to cancel it by.</summary>
	public class Marquee : MonoBehaviour
	{
		public enum EntryBehavior
		{
			FadeIn,
			PopIn,
		}

		public enum ExitBehavior
		{
			FadeOut,
			PopOut,
		}

		public class Message
		{
			public int Id;
			public string Text;
			public TextAnchor Anchor;
			public Color Color;
			public float Duration;
			public bool Interrupt;
			public float Height;
			public EntryBehavior Entry;
			public ExitBehavior Exit;
			public float TimeShown;
		}

		public UnityEngine.UI.Text Text;

		private readonly List<Message> queue = new List<Message>();
		private int nextId = 1;

		/// <summary>The message shown now, or null.</summary>
		public Message Current { get { return queue.Count > 0 ? queue[0] : null; } }

		/// <summary>Queues a message (or shows it at once when it interrupts) and returns its id.</summary>
		public int Display(string text, TextAnchor anchor, Color color, float duration, bool interrupt = false, float height = -1f,
			EntryBehavior entry = EntryBehavior.FadeIn, ExitBehavior exit = ExitBehavior.FadeOut)
		{
			var message = new Message { Id = nextId++, Text = text, Anchor = anchor, Color = color, Duration = duration,
				Interrupt = interrupt, Height = height, Entry = entry, Exit = exit };
			if (interrupt)
			{
				queue.Insert(0, message);
			}
			else
			{
				queue.Add(message);
			}
			refresh();
			return message.Id;
		}

		/// <summary>Takes the message of this id off (shown or queued) and clears the id.</summary>
		public void Cancel(ref int id)
		{
			int find = id;
			queue.RemoveAll(m => m.Id == find);
			id = -1;
			refresh();
		}

		public void CancelAll()
		{
			queue.Clear();
			refresh();
		}

		private void Update()
		{
			Message current = Current;
			if (current == null)
			{
				return;
			}
			current.TimeShown += Time.deltaTime;
			if (current.TimeShown >= current.Duration)
			{
				queue.RemoveAt(0);
				refresh();
			}
		}

		private void refresh()
		{
			if (Text == null)
			{
				return;
			}
			Message current = Current;
			Text.gameObject.SetActive(current != null);
			if (current != null)
			{
				Text.text = current.Text;
				Text.color = current.Color;
				Text.alignment = current.Anchor;
			}
		}
	}
}
