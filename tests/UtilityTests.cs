/*
 * Exercises the utility layer against a simulated engine. Each test starts with Engine.Reset, then
 * advances time with Engine.RunFrame or Engine.Run(seconds), and checks the events, state or log
 * text that result. Components get their inspector fields through chained Set calls that take a
 * field name. Log captures what a lambda writes to the log so its text can be searched.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using GameEngine.Components;
using GameEngine.Utility;
using IxvoRo.UnityExtensions;
using IxvoRo.UnityExtensions.AutoScrollContent;
using IxvoRo.UnityExtensions.Components;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class UtilityTests : EngineTest
    {
        /// <summary>
        /// A minimal subclass gives the singleton test a concrete type of its own.
        /// </summary>
        class Single : MonoSingleton<Single> { }

        [Fact]
        public void ListenableNotifiesEverySetButTheQuietOne()
        {
            var value = new Listenable<int>(1);
            var seen = new List<int>();
            value.ValueChange += seen.Add;
            // Setting the same value 2 twice still raises ValueChange both times, so duplicates
            // are recorded. SetValueQuietly changes the value with no event, which the int
            // conversion then shows as 3.
            value.Value = 2;
            value.Value = 2;
            value.SetValueQuietly(3);
            Assert.Equal(new[] { 2, 2 }, seen);
            Assert.Equal(3, (int)value);
        }

        [Fact]
        public void PanelsOpenAndCloseWithEventsAndSelectForNavigation()
        {
            Engine.Reset();
            var events = new GameObject("EventSystem").AddComponent<EventSystem>();
            var panel = new GameObject("Panel").AddComponent<PanelBase>();
            var content = new GameObject("Content");
            content.transform.SetParent(panel.transform);
            // The content starts inactive, so the later check shows that closing leaves it
            // inactive.
            content.SetActive(false);
            panel.Set("content", content);
            var raised = new List<string>();
            panel.OnPanelOpen += () => raised.Add("open");
            panel.OnPanelClose += () => raised.Add("close");
            // The first Open raises "open", and the second is ignored while already open. The
            // forced Open raises "open" again. The silent Close closes with no event, so the plain
            // Close has nothing to do, and only the forced Close raises "close".
            panel.Open();
            panel.Open();
            panel.Open(force: true);
            panel.Close(silently: true);
            panel.Close();
            panel.Close(force: true);
            Assert.Equal(new[] { "open", "open", "close" }, raised);
            Assert.True(panel.IsClose);
            // With the panel's GameObject inactive, Open only logs a message containing that
            // phrase.
            panel.gameObject.SetActive(false);
            Assert.Contains("jest nieaktywny", Log(() => panel.Open()));
            panel.Close();
            Assert.False(content.activeSelf);
            // SetNavigation hands selection to the EventSystem made at the start, which is why
            // that object exists.
            panel.SetNavigation(content);
            Assert.Same(content, events.currentSelectedGameObject);
        }

        [Fact]
        public void ScrollContentSpawnsPanelsAndSelectsOne()
        {
            Engine.Reset();
            // The list is created with new and given its container and prefab by field name. The
            // prefab is created as an asset.
            var list = new ScrollContent<ItemPanel, Item>().Set("scrollContent", new GameObject("List").transform)
                .Set("scrollContentPrefab", GameObject.CreateAsset("ItemPanel").AddComponent<ItemPanel>());
            var events = new List<string>();
            list.OnPanelSelectContent += (item, _) => events.Add("select " + item.Key);
            list.OnPanelDeselectContent += (item, _) => events.Add("deselect " + item.Key);
            // Panels are keyed by Item.Key, which is what makes Panels["a"] resolve.
            list.SpawnPanels(new[] { "a", "b" }.Select(key => new Item { Key = key }));
            list.Panels["a"].Select();
            // Selecting b while a is selected raises deselect for a before select for b, and
            // Selected follows the latest panel.
            list.Panels["b"].Select();
            Assert.Equal(new[] { "select a", "deselect a", "select b" }, events);
            Assert.Same(list.Panels["b"], list.Selected);
            var old = list.Panels["a"];
            // Spawning a new set drops the old panels. The old "a" panel compares equal to null
            // only after a frame has run, and its key no longer resolves, so SelectContent throws.
            list.SpawnPanels(new[] { new Item { Key = "c" } });
            list.Panels["c"].Select();
            Assert.Same(list.Panels["c"], list.Selected);
            Engine.RunFrame();
            Assert.True(old == null);
            Assert.Throws<KeyNotFoundException>(() => list.SelectContent(new Item { Key = "a" }));
        }

        [Fact]
        public void AudioExtensionRaisesPlaybackEvents()
        {
            Engine.Reset();
            var sound = new GameObject("Sound").AddComponent<AudioSourceExtension>();
            // 4410 samples at 44100 Hz is a 0.1 second clip, so running 0.2 s lets it finish.
            sound.Player.clip = AudioClip.Create("beep", 4410, 1, 44100, false);
            var events = new List<string>();
            sound.OnPlaybackStarted += () => events.Add("started");
            sound.OnPlaybackFinished += () => events.Add("finished");
            sound.OnPlaybackPaused += () => events.Add("paused");
            sound.OnPlaybackResumed += () => events.Add("resumed");
            sound.OnLoopPointReached += () => events.Add("loop");
            // The first Play contributes started and finished. The looping delayed phase yields
            // paused, loop and resumed in that order, with no started, and Stop adds no finished.
            // The last Play yields started and paused, no finish while paused, then resumed and
            // finished.
            sound.Play();
            Engine.Run(0.2f);
            sound.Player.loop = true;
            sound.PlayDelayed(0.1f);
            sound.Pause();
            sound.UnPause();
            Engine.Run(0.5f);
            sound.Stop();
            Engine.Run(0.1f);
            sound.Player.loop = false;
            sound.Play();
            sound.Pause();
            Engine.Run(0.2f);
            sound.UnPause();
            Engine.Run(0.2f);
            Assert.Equal(new[] { "started", "finished", "paused", "loop", "resumed", "started", "paused", "resumed", "finished" }, events);
            // This source has no clip, so Play must neither start playback nor log an exception.
            var silent = new GameObject("Silent").AddComponent<AudioSourceExtension>();
            var log = Log(() =>
            {
                silent.Play();
                Engine.Run(0.1f);
            });
            Assert.False(silent.Player.isPlaying);
            Assert.DoesNotContain("Exception", log);
        }

        [Fact]
        public void TransformCopyFollowsWhatItIsSetTo()
        {
            Engine.Reset();
            var target = new GameObject("Target").transform;
            target.position = new Vector3(1, 2, 3);
            target.rotation = Quaternion.Euler(0, 90, 0);
            target.localScale = Vector3.one * 2;
            // Only position and rotation are enabled, so the copy keeps scale one while the target
            // is scaled by 2.
            var copy = new GameObject("Copy").AddComponent<TransformCopy>().Set("CopyPosition", true).Set("CopyRotation", true);
            copy.SetTarget(target);
            // The copy is applied during a frame, hence RunFrame before the checks.
            Engine.RunFrame();
            Assert.Equal(target.position, copy.transform.position);
            Assert.Equal(90f, copy.transform.eulerAngles.y, 3);
            Assert.Equal(Vector3.one, copy.transform.localScale);
        }

        [Fact]
        public void WaitsAndDelayedCallsRunOnThePlayerLoop()
        {
            Engine.Reset();
            // WaitFramesAsync(2) needs two frames, while the end-of-frame wait completes on the
            // first.
            var frames = UnityExtension.WaitFramesAsync(2);
            var endOfFrame = UnityExtension.WaitForEndFrameAsync();
            Assert.False(endOfFrame.IsCompleted);
            Engine.RunFrame();
            Assert.True(endOfFrame.IsCompleted);
            Assert.False(frames.IsCompleted);
            Engine.RunFrame();
            Assert.True(frames.IsCompleted);
            var host = new GameObject("Host").AddComponent<PanelBase>();
            var calls = new List<string>();
            // At 0.4 s neither call is due. By 1.1 s in total both have run, in the order of their
            // delays, 0.5 then 1.0. The second form passes "argument" to calls.Add.
            UnityExtension.DelayedCall(host, () => calls.Add("plain"), 0.5f);
            UnityExtension.DelayedCall(host, calls.Add, 1f, "argument");
            Engine.Run(0.4f);
            Assert.Empty(calls);
            Engine.Run(0.7f);
            Assert.Equal(new[] { "plain", "argument" }, calls);
            var seconds = UnityExtension.WaitSecondsAsync(0.01f);
            // Sleeping between frames lets real time pass as well as frames. The bound of 500
            // rounds keeps the loop finite.
            for (var i = 0; i < 500 && !seconds.IsCompleted; i++)
            {
                System.Threading.Thread.Sleep(2);
                Engine.RunFrame();
            }
            Assert.True(seconds.IsCompleted);
        }

        [Fact]
        public void SpritesLayersChildrenAndStrings()
        {
            Engine.Reset();
            // The sprite spans the whole 64 by 32 texture with pivot x of 0.5.
            var sprite = new Texture2D(64, 32).ConvertToSprite();
            Assert.Equal((64f, 32f, 0.5f), (sprite.rect.width, sprite.rect.height, sprite.pivot.x));
            var root = new GameObject("Root");
            var child = new GameObject("Child");
            child.transform.SetParent(root.transform);
            child.SetActive(false);
            // The recursive setter also reaches the inactive child, so both end on layer 4.
            root.SetLayerRecursivelyByString("Water");
            Assert.Equal((4, 4), (root.layer, child.layer));
            // An unknown layer name leaves the layer unchanged. The non-recursive setter then
            // moves only the root.
            root.SetLayerByString("Nope");
            Assert.Equal(4, root.layer);
            root.SetLayerByString("UI");
            Assert.Equal((5, 4), (root.layer, child.layer));
            // With false the inactive child is not found, and with true it is.
            Assert.Null(root.FindChildByName("Child", false));
            Assert.Same(child.transform, root.FindChildByName("Child", true));
            // Repeated spaces collapse, each word gets an upper-case first letter and lower-case
            // rest, and null yields an empty string.
            Assert.Equal("HelloWorld", "hello  wORLD".ToUpperCamelCase());
            Assert.Equal("", ((string)null).ToUpperCamelCase());
            // Pure green gives the green weight alone, 0.7152, checked to six decimals.
            Assert.Equal(0.7152, new Color(0, 1, 0).GetLuminance(), 6);
        }

        [Fact]
        public void AssetsVersionTextSingletonsAndTriggerForwarding()
        {
            Engine.Reset();
            var asset = ScriptableObject.CreateInstance<EnumAutoGenerated>();
            var fields = new List<EnumInfo> { new EnumInfo { name = "A", value = 1 } };
            asset.SetName("Colors");
            asset.SetEnumFields(fields);
            // Clearing the list afterwards must not change the asset's count of one.
            fields.Clear();
            Assert.Equal(("Colors", 1), (asset.EnumName, asset.EnumFields.Count));

            var text = new GameObject("Version").AddComponent<TextMeshProUGUI>();
            // The <VERSION> token in displayText is replaced by Application.version once a frame
            // runs.
            new GameObject("Draw").AddComponent<PanelVersionDraw>().Set("textVersion", text).Set("displayText", "v<VERSION>");
            Engine.RunFrame();
            Assert.Equal("v" + Application.version, text.text);

            var first = new GameObject("One").AddComponent<Single>();
            Assert.Same(first, Single.Singleton);
            // Instantiating a second Single makes the clone the singleton, so the latest instance
            // wins.
            Assert.Same(Object.Instantiate(first), Single.Singleton);
            // DontDestroy is only added here, with no assertion.
            new GameObject("Kept").AddComponent<DontDestroy>();

            var sensor = new GameObject("Sensor");
            sensor.AddComponent<SphereCollider>().isTrigger = true;
            var share = sensor.AddComponent<CollisionShareEvent>();
            var touches = new List<string>();
            share.onTriggerEnter += other => touches.Add("enter " + other.name);
            share.onTriggerExit += other => touches.Add("exit " + other.name);
            var ball = new GameObject("Ball");
            ball.AddComponent<SphereCollider>();
            // The ball starts 5 units away, moves inside the trigger sphere, then back out, one
            // frame each, giving exactly one enter and one exit.
            ball.transform.position = new Vector3(0, 0, 5);
            Engine.RunFrame();
            ball.transform.position = new Vector3(0, 0, 0.5f);
            Engine.RunFrame();
            ball.transform.position = new Vector3(0, 0, 5);
            Engine.RunFrame();
            Assert.Equal(new[] { "enter Ball", "exit Ball" }, touches);

            var references = new EnumerableReferenceContainer<LobbyKind, GameObject>();
            references.elements.Add(new UnityObjectEnumerableReference<LobbyKind, GameObject> { type = LobbyKind.Open, reference = ball });
            // Lookup returns the reference for a listed kind and null for a kind with no entry,
            // and Name gives the enum name. With only Open listed, the random pick is expected to
            // be Open.
            Assert.Equal(("Open", ball, null), (references.elements[0].Name, references[LobbyKind.Open], references[LobbyKind.Closed]));
            Assert.Equal(LobbyKind.Open, references.GetRandomFromEnum());
        }

        /// <summary>
        /// Two kinds let one be listed and the other left missing.
        /// </summary>
        enum LobbyKind { Open, Closed }
    }
}
