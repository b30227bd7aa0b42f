/*
 * Checks small engine-level helpers directly, without booting the game. They are the packed entity
 * id, a counter that stores its number in another form, the delayed additive scene loader, the
 * formula evaluator and the JSON object round trip.
 */
using System.Collections;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests {
    /// <summary>The small rule-carrying classes of the first commit that need only the engine.</summary>
    public class FoundationTests {
        /// <summary>
        /// 1234 fits in 15 bits and is read back with its default flag. IsSameID compares only ids
        /// and IsSameDefault only flags, so the same id with different flags matches one and not
        /// the other. 40000 exceeds the 15-bit maximum of 32767.
        /// </summary>
        [Fact]
        public void EntityIdPacksIdAndDefaultFlagIntoOneValue() {
            var packed = EntityID.GetValue(1234, true);
            var id = new EntityID(packed);
            Assert.Equal(1234, id.ID);
            Assert.True(id.IsDefault);
            Assert.True(EntityID.IsSameID(packed, EntityID.GetValue(1234, false)));
            Assert.False(EntityID.IsSameDefault(packed, EntityID.GetValue(1234, false)));
            // An id wider than its 15 bits is refused rather than spilling into the flag.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => EntityID.GetValue(40000, false));
        }

        /// <summary>
        /// 10 + 5 - 3 + 1 gives 13. Reflection reads the private Value field to show that the raw
        /// stored number differs from the count.
        /// </summary>
        [Fact]
        public void ProtectedValueKeepsItsCountWhileStoringAnotherNumber() {
            ProtectedValue value = 10;
            value.Add(5);
            value.Dec(3);
            value++;
            Assert.Equal(13, (int)value);
            var stored = (int)typeof(ProtectedValue).GetField("Value",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(value);
            Assert.NotEqual(13, stored);
        }

        [Fact]
        public void SceneAddLoaderLoadsTheAdditiveSceneAfterItsWait() {
            Setup.Engine();
            var loaded = 0;
            Engine.RegisterScene("main_additive", () => { loaded++; new GameObject("additive"); });
            var splash = new GameObject("splash");
            splash.AddComponent<SceneAddLoader>();
            Engine.Wait(0.5f);
            Assert.Equal(0, loaded);
            Engine.Wait(1f);
            Assert.Equal(1, loaded);
            // Additive: the splash scene stays.
            Assert.True(splash);
            Assert.NotNull(Engine.Find("additive"));
        }

        [Fact]
        public void ExpressionWorksOutTheDataFormulas() {
            // For C = 2, 60 + 2 * 60 = 180. For C = 1000, 60060 is capped by min to 18000. The
            // last expression checks unary minus and precedence: -(3) * 3 + 2 = -7.
            var cooldown = new Expression("min( 60 + C * 60, 18000)");
            Assert.Equal(180, cooldown.EvaluateToInt(new Expression.Arg("C", 2)));
            Assert.Equal(18000, cooldown.EvaluateToInt(new Expression.Arg("C", 1000)));
            Assert.Equal(-7, new Expression("-(1 + 2) * 3 + 2").EvaluateToInt());
        }

        [Fact]
        public void JsonObjectRoundTripsAndReadsDefaults() {
            var json = new JsonObject { { "lvl", 3 }, { "name", "town \"A\"" }, { "list", new JsonArray { 1, 2.5 } } };
            var back = JsonObject.FromJson(json.ToJson());
            Assert.Equal(3, back.Get("lvl", 0));
            Assert.Equal("town \"A\"", back.Get("name", ""));
            Assert.Equal(2, ((JsonArray)back["list"]).Count);
            Assert.Equal(7, back.Get("missing", 7));
        }
    }
}
