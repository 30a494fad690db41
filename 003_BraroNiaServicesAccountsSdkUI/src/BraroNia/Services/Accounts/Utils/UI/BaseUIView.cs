using UnityEngine;

namespace BraroNia.Services.Accounts.Utils.UI
{
    /// <summary>
    /// A screen: the engine's Awake sets it up through InitView, and showing or hiding it switches its
    /// object on or off.
    /// </summary>
    public class BaseUIView : MonoBehaviour
    {
        protected void Awake()
        {
            InitView();
        }

        public virtual void InitView()
        {
        }

        public virtual void ShowView(params object[] objects)
        {
            gameObject.SetActive(true);
        }

        public virtual void HideView(params object[] objects)
        {
            gameObject.SetActive(false);
        }
    }
}
