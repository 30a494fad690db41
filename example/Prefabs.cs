/*
 * Builds a login screen's object tree in code. Node walks a path of named children and creates
 * whatever is missing, and the Add helpers put a component at a path. LoginView lays out every
 * named part before it adds the view itself, and each child that a component sits above is built
 * before that component.
 */
using BraroNia.Services.Accounts.Sdk.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds screens' object trees as their prefabs hold them; the engine stand-in runs Awake as each
    /// component is added.
    /// </summary>
    public static class Prefabs
    {
        /// <summary>
        /// The object at the path under the root, made with its parents where they are missing.
        /// </summary>
        public static GameObject Node(GameObject root, string path)
        {
            var node = root.transform;
            // Each segment is looked up among direct children and made only when absent, so paths
            // reuse objects: "A/B" then "A/C" give one A with two children.
            foreach (var name in path.Split('/'))
            {
                var child = node.Find(name);
                if (child == null)
                {
                    child = new GameObject(name).transform;
                    child.SetParent(node);
                }

                node = child;
            }

            return node.gameObject;
        }

        /// <summary>
        /// The new() constraint matches the one on the engine's AddComponent.
        /// </summary>
        public static T Add<T>(GameObject root, string path) where T : Component, new()
        {
            return Node(root, path).AddComponent<T>();
        }

        public static Button AddButton(GameObject root, string path)
        {
            // The text child is made first, so the Button already has it when its Awake runs.
            Add<Text>(root, path + "/Text");
            return Add<Button>(root, path);
        }

        public static InputField AddInput(GameObject root, string path)
        {
            Add<Text>(root, path + "/Placeholder");
            return Add<InputField>(root, path);
        }

        public static AccountLoginView LoginView()
        {
            var root = new GameObject("AccountLoginView");
            const string content = "AccountLoginContent/";
            AddInput(root, content + "AccountContent/AccountInputField");
            Add<Image>(root, content + "AccountContent/AccountInputField/Image");
            Add<Image>(root, content + "AccountContent/AccountInputField/PhoneOnlyImage");
            Add<Dropdown>(root, content + "AccountContent/AccountDropdown");
            AddInput(root, content + "PasswordContent/PasswordInputField");
            AddButton(root, content + "PasswordContent/PasswordSeeBtn");
            AddButton(root, content + "PasswordContent/PasswordNotSeeBtn");
            AddButton(root, content + "LoginBtn");
            AddButton(root, content + "SundryContent/GotoPhoneRegisteViewBtn");
            AddButton(root, content + "SundryContent/GotoChangePasswordViewBtn");
            Add<Toggle>(root, content + "PrivacyTog");
            AddButton(root, content + "PrivacyTog/Button");
            // Only an object is made here, with no component.
            Node(root, content + "PrivacyTog/Background_Red");
            AddButton(root, "Title/ExitBtn");
            Add<Text>(root, "Title/Text");
            // The view is added last, once the whole tree exists, because the root is active and
            // the view's Awake runs at once.
            return root.AddComponent<AccountLoginView>();
        }
    }
}
