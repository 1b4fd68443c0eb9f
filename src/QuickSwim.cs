/*
 * A BepInEx plugin that binds config entries and applies Harmony patches that change swimming for
 * the local player only. Swim speed scales with the Swim skill, and Swim experience is multiplied.
 * Holding Ctrl moves a shared depth value along the look pitch, Space brings it back, and the
 * LateUpdate postfix sets the player's height from that depth, stopped by a raycast floor. While
 * the depth is active, the UpdateSwimming postfix clears vertical body velocity. Deep dives drain
 * stamina, can deal damage and swap in underwater fog, whose original RenderSettings are saved and
 * restored by reflection.
 */
using HarmonyLib;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace NadoFundo
{
    [BepInPlugin("renrivo.QuickSwim", "Quick Swim", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static so the patch classes can read the values without a plugin instance.
        /// </summary>
        public static ConfigEntry<bool> Ligado;
        public static ConfigEntry<bool> Mergulho;
        public static ConfigEntry<float> VelocidadeMin;
        public static ConfigEntry<float> VelocidadeMax;
        public static ConfigEntry<float> GastoMin;
        public static ConfigEntry<float> GastoMax;
        public static ConfigEntry<float> Regen;
        public static ConfigEntry<float> Exp;
        public static ConfigEntry<float> Dano;
        public static ConfigEntry<float> Nevoa;
        public static ConfigEntry<float> Brilho;

        /// <summary>
        /// Maps the Swim level to 0..1 after clamping, so level 45 gives 0.45 and any level above
        /// 100 gives 1.
        /// </summary>
        public static float FatorNado(Player jogador)
        {
            float nivel = jogador.GetSkillLevel(Skills.SkillType.Swim);
            if (nivel < 0f) nivel = 0f;
            if (nivel > 100f) nivel = 100f;
            return nivel / 100f;
        }

        /// <summary>
        /// The entries are bound before PatchAll, so no patch can run while an entry is still null.
        /// </summary>
        private void Awake()
        {
            Ligado = Config.Bind("General", "Enabled", true, "Turns the mod on in this game. Only your own game needs this mod.");
            Mergulho = Config.Bind("Dive", "Enabled", true, "Hold Ctrl in the water and look with the mouse to dive or rise.");
            VelocidadeMin = Config.Bind("Swim", "SpeedMin", 2f, "Speed with the Swim skill at zero.");
            VelocidadeMax = Config.Bind("Swim", "SpeedMax", 7f, "Speed with the Swim skill at 100. It rises with the level.");
            GastoMin = Config.Bind("Stamina", "DrainAtStart", 14f, "Stamina spent swimming with little skill.");
            GastoMax = Config.Bind("Stamina", "DrainAtMax", 4f, "Stamina spent swimming with the skill at maximum.");
            Regen = Config.Bind("Stamina", "RegenWhileStill", 8f, "Stamina per second while still in the water, at maximum Swim.");
            Exp = Config.Bind("Swim", "Exp", 1f, "Multiplies Swim skill experience. 1 is the game default.");
            Dano = Config.Bind("Dive", "DamageWithoutStamina", 10f, "Damage per second underwater with no stamina.");
            Nevoa = Config.Bind("Water", "Fog", 0.08f, "Fog underwater. 0 turns it off.");
            Brilho = Config.Bind("Water", "Brightness", 0.45f, "How clear the water is. 0 is dark, 1 is bright.");
            new Harmony("renrivo.QuickSwim").PatchAll();
        }
    }

    [HarmonyPatch(typeof(Player), "RaiseSkill")]
    public static class ExpPatch
    {
        /// <summary>
        /// Only the local player's Swim gains are changed; a multiplier of 1 leaves them as they
        /// are and 0 removes them.
        /// </summary>
        static void Prefix(Player __instance, Skills.SkillType skill, ref float value)
        {
            if (!Plugin.Ligado.Value || __instance != Player.m_localPlayer) return;
            if (skill != Skills.SkillType.Swim) return;
            value = value * Plugin.Exp.Value;
        }
    }

    [HarmonyPatch(typeof(Character), "UpdateSwimming")]
    public static class VelocidadePatch
    {
        /// <summary>
        /// Runs on every call, so config edits apply on the next call. At skill 45 the speed is
        /// Lerp(2, 7, 0.45) = 4.25.
        /// </summary>
        static void Prefix(Character __instance)
        {
            Player jogador = __instance as Player;
            if (jogador == null || jogador != Player.m_localPlayer || !Plugin.Ligado.Value) return;

            float fator = Plugin.FatorNado(jogador);
            jogador.m_swimSpeed = Mathf.Lerp(Plugin.VelocidadeMin.Value, Plugin.VelocidadeMax.Value, fator);
            jogador.m_swimStaminaDrainMinSkill = Plugin.GastoMin.Value;
            jogador.m_swimStaminaDrainMaxSkill = Plugin.GastoMax.Value;
        }

        /// <summary>
        /// Reads the depth last set by the LateUpdate postfix, and clears vertical velocity only
        /// once that depth passes 0.05.
        /// </summary>
        static void Postfix(Character __instance, Rigidbody ___m_body)
        {
            Player jogador = __instance as Player;
            if (jogador == null || jogador != Player.m_localPlayer || !Plugin.Ligado.Value) return;
            if (!Plugin.Mergulho.Value || MergulhoPatch.Profundidade < 0.05f || ___m_body == null) return;

            Vector3 velocidade = ___m_body.linearVelocity;
            velocidade.y = 0f;
            ___m_body.linearVelocity = velocidade;
        }
    }

    [HarmonyPatch(typeof(Player), "LateUpdate")]
    public static class MergulhoPatch
    {
        /// <summary>
        /// Meters below the recorded surface, kept in 0..60; values up to 0.05 count as being at
        /// the surface.
        /// </summary>
        public static float Profundidade;

        /// <summary>
        /// Height of the water surface, taken while the depth was still at the surface.
        /// </summary>
        static float superficie;
        /// <summary>
        /// True while the fields below hold the scene's original fog, so it is saved once and
        /// restored once.
        /// </summary>
        static bool nevoaAtiva;
        static bool fogLigado;
        static int modo;
        static float densidade;
        static Color cor;

        static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer) return;

            // Leaving the water or turning the mod off resets the depth and restores the fog.
            if (!Plugin.Ligado.Value || !__instance.IsSwimming())
            {
                Profundidade = 0f;
                RestaurarNevoa();
                return;
            }

            float fator = Plugin.FatorNado(__instance);
            // Drain falls as skill rises: at 0.45 it is 14 - 0.45 × 10 = 9.5 per second.
            float gasto = Mathf.Lerp(Plugin.GastoMin.Value, Plugin.GastoMax.Value, fator);
            bool desce = Tecla(KeyCode.LeftControl) || Tecla(KeyCode.RightControl);
            bool sobe = Tecla(KeyCode.Space);

            float antes = Profundidade;

            if (Plugin.Mergulho.Value && desce)
            {
                Vector3 olhar = __instance.GetLookDir();
                // Looking down gives a negative y, so depth grows. With y = -0.5, speed 4.25 and
                // dt 0.02 it grows by 0.0425. Looking level changes nothing.
                Profundidade -= olhar.y * __instance.m_swimSpeed * Time.deltaTime;
            }

            // Rising runs three times as fast as diving: 4.25 × 3 × 0.02 = 0.255 per frame.
            if (sobe) Profundidade = Mathf.MoveTowards(Profundidade, 0f, __instance.m_swimSpeed * 3f * Time.deltaTime);

            if (Profundidade < 0f) Profundidade = 0f;
            if (Profundidade > 60f) Profundidade = 60f;

            // Uses the depth from before this frame's change, so the surface is taken while the
            // player still sits at it.
            if (antes <= 0.05f) superficie = __instance.transform.position.y;

            if (Profundidade > 0.05f)
            {
                // Se o chao vem antes, ele e que trava o mergulho.
                Vector3 pos = __instance.transform.position;
                float alvo = superficie - Profundidade;
                float chao = Chao(pos, superficie);
                // With the surface at 30 and a hit at 25, the floor is 25.7. A depth of 5 would
                // aim for 25, so the height becomes 25.7 and the depth 4.3.
                if (alvo < chao) { alvo = chao; Profundidade = superficie - alvo; if (Profundidade < 0f) Profundidade = 0f; }

                pos.y = alvo;
                __instance.transform.position = pos;
            }

            // Between 0.05 and 0.6 the player is held below the surface but gets no drain, damage
            // or fog, and can still regain stamina.
            bool mergulhado = Profundidade > 0.6f;

            if (mergulhado)
            {
                __instance.UseStamina(gasto * Time.deltaTime);
                // Health is set directly and never goes below 0.
                if (__instance.GetStamina() <= 0.5f && Plugin.Dano.Value > 0f)
                {
                    __instance.SetHealth(Mathf.Max(0f, __instance.GetHealth() - Plugin.Dano.Value * Time.deltaTime));
                }
                AplicarNevoa();
            }
            else
            {
                RestaurarNevoa();
                // Needs near-stillness. The rate scales with skill, so there is no regen at skill
                // 0 and 8 per second at skill 100 by default.
                if (__instance.GetVelocity().magnitude < 0.35f && Plugin.Regen.Value > 0f)
                    __instance.AddStamina(Plugin.Regen.Value * fator * Time.deltaTime);
            }
        }

        /// <summary>
        /// Gives the lowest height the dive may reach at the player's x and z.
        /// </summary>
        static float Chao(Vector3 pos, float agua)
        {
            Vector3 baixo = new Vector3(pos.x, agua - 0.3f, pos.z);
            // The ray starts 0.3 below the surface, and the hit point is raised by 0.7 to keep the
            // player above the ground. With no hit, the floor is 60 below the surface, matching
            // the depth cap. The ray skips the player's layer, so the player is never the floor.
            if (Physics.Raycast(baixo, Vector3.down, out RaycastHit hit, 120f, ~(1 << Player.m_localPlayer.gameObject.layer))) return hit.point.y + 0.7f;
            return agua - 60f;
        }

        static bool Tecla(KeyCode tecla)
        {
            // If the legacy input type or its GetKey method can't be found, every key reads as not
            // pressed.
            System.Type tipo = System.Type.GetType("UnityEngine.Input, UnityEngine.InputLegacyModule");
            if (tipo == null) return false;
            System.Reflection.MethodInfo metodo = tipo.GetMethod("GetKey", new System.Type[] { typeof(KeyCode) });
            if (metodo == null) return false;
            return (bool)metodo.Invoke(null, new object[] { tecla });
        }

        static void AplicarNevoa()
        {
            // With fog at 0 or less nothing is saved, so the matching restore does nothing either.
            if (Plugin.Nevoa.Value <= 0f) return;
            if (!nevoaAtiva)
            {
                fogLigado = LerBool("fog");
                modo = LerInt("fogMode");
                densidade = LerFloat("fogDensity");
                cor = LerCor("fogColor");
                nevoaAtiva = true;
            }
            float brilho = Plugin.Brilho.Value;
            // Brightness scales the RGB color. At 0.45 it is (0.018, 0.072, 0.126), and the floor
            // of 0.05 stops it from going fully black.
            if (brilho < 0.05f) brilho = 0.05f;
            Escrever("fog", true);
            Escrever("fogMode", 2);
            Escrever("fogDensity", Plugin.Nevoa.Value);
            Escrever("fogColor", new Color(0.04f * brilho, 0.16f * brilho, 0.28f * brilho, 1f));
        }

        static void RestaurarNevoa()
        {
            if (!nevoaAtiva) return;
            Escrever("fog", fogLigado);
            Escrever("fogMode", modo);
            Escrever("fogDensity", densidade);
            Escrever("fogColor", cor);
            nevoaAtiva = false;
        }

        /// <summary>
        /// RenderSettings is looked up by name, and each read or write gives up quietly when the
        /// type or property is missing.
        /// </summary>
        static System.Type TipoCena()
        {
            return System.Type.GetType("UnityEngine.RenderSettings, UnityEngine.CoreModule");
        }

        static void Escrever(string nome, object valor)
        {
            System.Type tipo = TipoCena();
            if (tipo == null) return;
            System.Reflection.PropertyInfo propriedade = tipo.GetProperty(nome);
            if (propriedade == null) return;
            // SetValue needs the property's enum type, so an int mode such as 2 is converted
            // first.
            if (nome == "fogMode") valor = System.Enum.ToObject(propriedade.PropertyType, valor);
            propriedade.SetValue(null, valor, null);
        }

        static bool LerBool(string nome)
        {
            object valor = Ler(nome);
            return valor is bool && (bool)valor;
        }

        static int LerInt(string nome)
        {
            object valor = Ler(nome);
            // With no value, the saved mode is 2, the same mode that AplicarNevoa writes.
            if (valor == null) return 2;
            return System.Convert.ToInt32(valor);
        }

        static float LerFloat(string nome)
        {
            object valor = Ler(nome);
            if (valor == null) return 0f;
            return System.Convert.ToSingle(valor);
        }

        static Color LerCor(string nome)
        {
            object valor = Ler(nome);
            if (valor is Color) return (Color)valor;
            // A missing or non-Color value is saved as gray, and that gray is written back on
            // restore.
            return Color.gray;
        }

        static object Ler(string nome)
        {
            System.Type tipo = TipoCena();
            if (tipo == null) return null;
            System.Reflection.PropertyInfo propriedade = tipo.GetProperty(nome);
            if (propriedade == null) return null;
            return propriedade.GetValue(null, null);
        }
    }
}
