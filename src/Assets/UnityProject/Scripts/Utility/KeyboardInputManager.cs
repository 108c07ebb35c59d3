/*
 * Keeps two most-recent-first stacks, one of scrollable areas and one of keyboard-closable popups,
 * plus one fallback action for escape presses that nothing else handles. Pushing an item that is
 * already present moves it to the front instead of adding a duplicate. Popping removes the item
 * wherever it sits, not only from the front.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrassUnity
{
	public class KeyboardInputManager : MonoBehaviour
	{
		private const float ScrollSpeed = .01f;

		private Action unhandledEscapeKeyAction;

		private LinkedList<ScrollableAreaComponent> scrollableAreaComponentStack 
			= new LinkedList<ScrollableAreaComponent>();
		private LinkedList<IKeyboardClosablePopup> viewStack = new LinkedList<IKeyboardClosablePopup>();
		
		private void Update()
		{
		}

		public void PushScrollableAreaComponentToStack(ScrollableAreaComponent scrollableAreaComponent)
		{
			// Contains and Remove each scan the whole list, so each push costs time in proportion
			// to the stack size.
			if (scrollableAreaComponentStack.Contains(scrollableAreaComponent))
			{
				scrollableAreaComponentStack.Remove(scrollableAreaComponent);
			}

			scrollableAreaComponentStack.AddFirst(scrollableAreaComponent);
		}

		public void PopScrollableAreaComponentFromStack(ScrollableAreaComponent scrollableAreaComponent)
		{
			scrollableAreaComponentStack.Remove(scrollableAreaComponent);
		}

		public void PushViewToStack(IKeyboardClosablePopup popup)
		{
			if (viewStack.Contains(popup))
			{
				viewStack.Remove(popup);
			}

			viewStack.AddFirst(popup);
		}

		public void PopViewFromStack(IKeyboardClosablePopup popup)
		{
			viewStack.Remove(popup);
		}

		public void RegisterUnhandledEscapeKeyAction(Action action)
		{
			// Each registration replaces the previous action, so only the latest one is kept.
			unhandledEscapeKeyAction = action;
		}
	}
}
