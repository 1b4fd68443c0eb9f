/*
 * Checks the plug-in's behaviour through Programa's helpers. The static constructor deletes the
 * settings file and loads the plug-in once, so the file then holds exactly the defaults Awake
 * writes. xUnit builds a new instance for each test, and so a new level-50 local player at the
 * water line over ground at 22. Each test sets keys, settings or fields, runs 0.02 s frames, and
 * checks height, stamina, health, skill levels and fog against numbers worked from those defaults.
 * Dispose puts the settings and keys back, so the next test starts from the same state.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace NadoFundo
{
    // One class, so the tests run one at a time over the plug-in's shared static state.
    public class TestesNado : IDisposable
    {
        static readonly string Arquivo = Path.Combine("BepInEx", "config", "renrivo.QuickSwim.cfg");
        /// <summary>
        /// Runs for every test after the static constructor, and makes this player the local one
        /// again.
        /// </summary>
        readonly Player jogador = Programa.CriarJogador(50f);

        static TestesNado()
        {
            // A fresh settings file shows what Awake writes; Harmony patches once for the run.
            if (File.Exists(Arquivo)) File.Delete(Arquivo);
            Programa.CarregarPlugin();
        }

        public void Dispose()
        {
            Input.keysHeld.Clear();
            // These are the defaults Awake writes, so each test starts from them whatever it
            // changed.
            Plugin.Ligado.Value = true;
            Plugin.Mergulho.Value = true;
            Plugin.Exp.Value = 1f;
            Plugin.Nevoa.Value = 0.08f;
            // Leaving the water resets the plug-in's depth and gives back the scene's fog.
            Player.m_localPlayer.transform.position = new Vector3(0f, 99f, 0f);
            Programa.Quadro(Player.m_localPlayer);
        }

        float Altura => jogador.transform.position.y;

        static (bool, FogMode, float, Color) Nevoa() => (RenderSettings.fog, RenderSettings.fogMode, RenderSettings.fogDensity, RenderSettings.fogColor);

        void Quadros(int quantos)
        {
            for (int i = 0; i < quantos; i++) Programa.Quadro(jogador);
        }

        // At level 50, looking straight down adds 4.5 × 0.02 = 0.09 of depth a frame.
        void Mergulhar(int quantos)
        {
            Input.keysHeld.Add(KeyCode.LeftControl);
            jogador.m_lookDir = Vector3.down;
            Quadros(quantos);
            // Clears every held key, so a Space pressed before a dive is released too.
            Input.keysHeld.Clear();
        }

        [Fact]
        public void AwakeEscreveAsOnzeConfiguracoesComSeusPadroes()
        {
            // Each key sits under its section with its default.
            string texto = string.Join("|", File.ReadAllLines(Arquivo).Where(linha => !linha.StartsWith("##")));
            Assert.Equal("[General]|Enabled = True||[Dive]|Enabled = True||DamageWithoutStamina = 10||[Swim]|SpeedMin = 2||SpeedMax = 7||Exp = 1||"
                + "[Stamina]|DrainAtStart = 14||DrainAtMax = 4||RegenWhileStill = 8||[Water]|Fog = 0.08||Brightness = 0.45|", texto);
        }

        [Fact]
        public void OPassoDeNadoUsaAVelocidadeEOGastoDoNivel()
        {
            Programa.Quadro(jogador);
            // SpeedMin 2 and SpeedMax 7 at level 50 give 2 + 5 × 0.5 = 4.5; the two drain fields
            // take DrainAtStart and DrainAtMax as they are.
            Assert.Equal((4.5f, 14f, 4f), (jogador.m_swimSpeed, jogador.m_swimStaminaDrainMinSkill, jogador.m_swimStaminaDrainMaxSkill));
        }

        [Fact]
        public void AExperienciaDeNadoEMultiplicadaPorExp()
        {
            Plugin.Exp.Value = 3f;
            jogador.RaiseSkill(Skills.SkillType.Swim, 2f);
            // 50 + 2 × 3 = 56.
            Assert.Equal(56f, jogador.GetSkillLevel(Skills.SkillType.Swim));
        }

        [Fact]
        public void CtrlOlhandoParaBaixoMergulhaEEspacoVoltaASuperficie()
        {
            Mergulhar(2);
            Assert.Equal(Programa.Agua - 0.18f, Altura, 4);
            // The swim step that follows must not float the diver back up.
            Programa.FixedUpdate.Invoke(jogador, null);
            Assert.Equal(Programa.Agua - 0.18f, Altura, 4);
            Input.keysHeld.Add(KeyCode.Space);
            Quadros(10);
            // Compared exactly, so the rise must stop at the water level and not above it.
            Assert.Equal(Programa.Agua, Altura);
        }

        [Fact]
        public void DebaixoDAguaGastaFolegoESemFolegoPerdeVida()
        {
            Mergulhar(10);
            float folego = jogador.GetStamina();
            Programa.Quadro(jogador);
            // Level 50 drains halfway between 14 and 4, 9 a second; no stamina costs 10 health a second.
            Assert.Equal(folego - 9f * 0.02f, jogador.GetStamina(), 4);
            jogador.m_stamina = 0f;
            Programa.Quadro(jogador);
            // From 100, one frame costs 10 × 0.02 = 0.2.
            Assert.Equal(100f - 10f * 0.02f, jogador.GetHealth(), 4);
        }

        [Fact]
        public void BoiandoParadoRecuperaFolego()
        {
            jogador.m_stamina = 50f;
            Programa.Quadro(jogador);
            // RegenWhileStill 8 × level 50 / 100 is 4 a second.
            Assert.Equal(50f + 4f * 0.02f, jogador.GetStamina(), 4);
        }

        [Fact]
        public void DebaixoDAguaHaNevoaENaSuperficieVoltaADaCena()
        {
            // The scene's own fog differs from the plug-in's in every setting.
            RenderSettings.fog = false;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogDensity = 0.02f;
            RenderSettings.fogColor = Color.gray;
            var cena = Nevoa();
            Mergulhar(10);
            // The plug-in's fog is on and exponential, with the density taken from the Fog
            // setting, 0.08.
            Assert.Equal((true, FogMode.Exponential, 0.08f), (RenderSettings.fog, RenderSettings.fogMode, RenderSettings.fogDensity));
            Input.keysHeld.Add(KeyCode.Space);
            Quadros(10);
            // All four values, colour included, must come back exactly as the scene had them.
            Assert.Equal(cena, Nevoa());
        }

        [Fact]
        public void SoOJogadorLocalESoONadoMudam()
        {
            // Another player floats at its own water level, 0.
            Player outro = new Player { m_lookDir = Vector3.down };
            outro.m_skillLevels[Skills.SkillType.Swim] = 50f;
            // Ctrl is held for the other player too, so only its being non-local keeps it from
            // diving.
            Input.keysHeld.Add(KeyCode.LeftControl);
            Plugin.Exp.Value = 3f;
            for (int i = 0; i < 10; i++) Programa.Quadro(outro);
            outro.RaiseSkill(Skills.SkillType.Swim, 2f);
            jogador.RaiseSkill(Skills.SkillType.Run, 2f);
            // The other player keeps swim speed 2 and height 0, and its XP is not multiplied; the
            // local player's Run XP is not multiplied either, so 2 stays 2.
            Assert.Equal((2f, 0f, 52f, 2f), (outro.m_swimSpeed, outro.transform.position.y, outro.GetSkillLevel(Skills.SkillType.Swim), jogador.GetSkillLevel(Skills.SkillType.Run)));
        }

        [Fact]
        public void DesligarOPluginOMergulhoOuANevoaNaoMudaNada()
        {
            Plugin.Ligado.Value = false;
            Plugin.Exp.Value = 3f;
            jogador.m_stamina = 50f;
            Mergulhar(10);
            jogador.RaiseSkill(Skills.SkillType.Swim, 2f);
            // With the plug-in off: game speed 2, no dive, stamina unchanged, and XP 50 + 2 with
            // no multiplier.
            Assert.Equal((2f, Programa.Agua, 50f, 52f), (jogador.m_swimSpeed, Altura, jogador.GetStamina(), jogador.GetSkillLevel(Skills.SkillType.Swim)));
            Plugin.Ligado.Value = true;
            Plugin.Mergulho.Value = false;
            Mergulhar(10);
            Assert.Equal(Programa.Agua, Altura);
            Plugin.Mergulho.Value = true;
            Plugin.Nevoa.Value = 0f;
            // Taken after a dive with diving off, which left the scene's fog as it was.
            var cena = Nevoa();
            Mergulhar(10);
            Assert.Equal(cena, Nevoa());
        }

        [Fact]
        public void OChaoEOLimiteDe60ParamOMergulho()
        {
            // The ray to the ground passes the player's own collider.
            Mergulhar(200);
            // 200 × 0.09 = 18 would pass the ground at 22; the dive stops 0.7 above it, at 22.7.
            Assert.Equal(Programa.Agua - 8f + 0.7f, Altura, 4);
            Physics.groundHeights.Clear();
            Mergulhar(1000);
            // With no ground, 1000 × 0.09 = 90 reaches the 60 limit, so the height is 30 − 60 =
            // −30.
            Assert.Equal(Programa.Agua - 60f, Altura, 4);
        }

        [Fact]
        public void AVidaNaoCaiAbaixoDeZeroENadandoNaoHaRegen()
        {
            jogador.m_stamina = 50f;
            jogador.m_moveDir = new Vector3(0f, 0f, 1f);
            Programa.Quadro(jogador);
            // Moving forward, so the regen for standing still does not apply.
            Assert.Equal(50f, jogador.GetStamina());
            Mergulhar(10);
            jogador.m_stamina = 0f;
            jogador.m_health = 0.1f;
            Programa.Quadro(jogador);
            // 0.1 − 0.2 would go below zero, so health stops at 0.
            Assert.Equal(0f, jogador.GetHealth());
        }
    }
}
