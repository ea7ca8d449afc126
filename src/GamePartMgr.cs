/*
 * Keeps a registry of game parts keyed by Key and switches between them one at a time. The current
 * part's Quit gets a callback, and only when that callback runs does the new part become current
 * and receive Enter with the caller's data. EmptyPart shows the "DlgSelect" window on entry and
 * destroys the WindowManager before signalling that it has finished.
 */
using System;
using System.Collections.Generic;
using BS.PubStruct;
using GameProcess.View;
using UnityEngine;

namespace GameProcess
{
    public abstract class BaseGamePart
    {
        public abstract string Key { get; }

        public abstract void Enter(object data);

        public abstract void Quit(Action finishCb);
    }

    class EmptyPart : BaseGamePart
    {
        public override string Key => "GamePart_Empty";

        public override void Enter(object data)
        {
            WindowManager.Instance.ShowWindow("DlgSelect");
        }

        public override void Quit(Action finishCb)
        {
            WindowManager.Destroy();
            finishCb?.Invoke();
        }
    }
    
    public class GamePartMgr
    {
        /// <summary>
        /// Registering a second part with the same Key logs a warning and replaces the first.
        /// </summary>
        private Dictionary<string, BaseGamePart> _allParts = new Dictionary<string, BaseGamePart>();

        public GamePartMgr()
        {
            Init();
        }

        public void Init()
        {
            // The constructor runs this too, so a new manager starts with no current part and an
            // empty registry.
            Quit();
        }
        
        public void Quit()
        {
            // The callback is null here, so nothing is entered afterwards; parts must accept a
            // null finishCb.
            CurrentPart?.Quit(null);
            CurrentPart = null;
            _allParts.Clear();
        }

        public void RegisterGamePart(BaseGamePart part)
        {
            if (part == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(part.Key))
            {
                return;
            }

            if (_allParts.ContainsKey(part.Key))
            {
                Debug.LogWarning("GamePartMgr get multiple key:" + part.Key);
            }

            _allParts[part.Key] = part;
        }

        public void UnregisterGamePart(BaseGamePart part)
        {
            if (part == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(part.Key))
            {
                return;
            }

            if (!_allParts.ContainsKey(part.Key))
            {
                return;
            }

            _allParts.Remove(part.Key);
        }

        public void ChangeGamePart(string key, object data = null)
        {
            if (!_allParts.ContainsKey(key) || _allParts[key] == null)
            {
                Debug.LogError("Don't have game part:" + key);
                return;
            }
            var newPart = _allParts[key];
            var currentPart = CurrentPart;
            // Switching to the part that is already current does nothing, so its Enter is not
            // called twice.
            if (currentPart != null && string.Equals(newPart.Key, currentPart.Key))
            {
                return;
            }
            if (currentPart != null)
            {
                try
                {
                    // If Quit never invokes the callback, CurrentPart stays on the old part and
                    // the new one is never entered.
                    currentPart.Quit(()=>
                    {
                        CurrentPart = newPart;
                        newPart?.Enter(data);
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    // If Quit threw after already invoking the callback, the new part is current
                    // and is not entered a second time.
                    if (CurrentPart != newPart)
                    {
                        CurrentPart = newPart;
                        newPart?.Enter(data);
                    }
                }
            }
            else
            {
                CurrentPart = newPart;
                newPart?.Enter(data);
            }
        }

        public BaseGamePart CurrentPart {get; private set;}
    }
}
