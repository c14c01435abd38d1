// The intro scene (build index 0): the intro video, the nickname and EULA panels of a first run,
// the transition to the menu; the TransitionManager and Discord presence that live on from here.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds scene 0 in code: camera, event system, the scene changer and a presence
        /// component, then one canvas holding the video, the nickname, EULA and ads panels and a
        /// transition group, all handed to a single Intro component by field name.
        /// </summary>
        static void IntroScene0()
        {
            Add<Camera>("Main Camera").tag = "MainCamera";
            Add<EventSystem>("EventSystem");
            // Runs before the canvas is built, so the scene changer exists whenever scene 0 is the
            // first scene loaded; when one is already alive, nothing new is made.
            TransitionManagerIfMissing();
            Add<DiscordRichPresence>("DiscordRichPresence");

            Transform canvas = Obj("Canvas", null, typeof(RectTransform), typeof(Canvas)).transform;
            var video = Add<VideoPlayer>("Video", canvas);
            video.clip = new VideoClip("Intro", 2.0);

            GameObject namePanel = MenuScene.AddRect(canvas, "NamePanel").gameObject;
            MenuScene.AddText(namePanel.transform, "Prompt", "Choose a nickname (at least 2 letters)");
            var field = Obj("Nickname", namePanel.transform, typeof(RectTransform)).AddComponent<TMP_InputField>();
            field.textComponent = MenuScene.AddText(field.transform, "Text", "");
            field.characterLimit = 20;
            Button accept = MenuScene.AddButton(namePanel.transform, "Continue", "Continue");
            // The Continue button starts disabled and nothing here enables it; the Intro component
            // gets it as nicknameButton, along with every edit of the nickname field.
            accept.interactable = false;

            GameObject eulaPanel = MenuScene.AddRect(canvas, "EulaPanel").gameObject;
            MenuScene.AddText(eulaPanel.transform, "Text", "End-user licence agreement: by playing you accept the terms of use.");
            Button acceptEula = MenuScene.AddButton(eulaPanel.transform, "Accept", "Accept");
            GameObject iosAds = MenuScene.AddRect(canvas, "AdsPanel").gameObject;

            var transition = Obj("Transition", canvas, typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            // Starts transparent so the panels show; the Intro gets it together with a 0.5 s
            // tween.
            transition.alpha = 0;

            var intro = Add<Intro>("Intro").Set("vid", video).Set("nicknameButton", accept).Set("namePanel", namePanel)
                .Set("eulaPanel", eulaPanel).Set("iosAdsPanel", iosAds).Set("transition", transition)
                .Set("transitionTween", new AutoTween { time = 0.5f });
            // These listeners need the Intro instance built just above, since they point at its
            // methods.
            field.onValueChanged.AddListener(intro.UpdateNickname);
            accept.onClick.AddListener(intro.AcceptNickname);
            acceptEula.onClick.AddListener(intro.AcceptEula);
        }

        /// <summary>
        /// The scene changer: made once (in scene 0, or in any scene loaded first) and kept across loads,
        /// with its own fade canvas.
        /// </summary>
        public static TransitionManager TransitionManagerIfMissing()
        {
            // While TransitionManager.instance is non-null, the existing manager is returned and
            // nothing is built.
            if (TransitionManager.instance != null) return TransitionManager.instance;
            GameObject go = Obj("TransitionManager");
            Transform canvas = Obj("TransitionCanvas", go.transform, typeof(RectTransform), typeof(Canvas)).transform;
            var fade = Obj("Fade", canvas, typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            fade.alpha = 0;
            // The fade group starts transparent and inactive; the manager receives it as
            // transitionGroup.
            fade.gameObject.SetActive(false);
            return go.AddComponent<TransitionManager>().Set("keepAlive", true).Set("transitionGroup", fade);
        }
    }
}
