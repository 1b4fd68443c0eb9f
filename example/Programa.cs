/*
 * Drives the swimming plug-in without the game. It loads the plug-in by running its private Awake,
 * then builds one local player floating at the water line, over ground 8 units below. Frames are
 * stepped by invoking the player's private FixedUpdate and then LateUpdate, each 0.02 s long. Main
 * runs a scripted session (an XP gain, then swimming, diving, holding breath, rising and floating)
 * and prints the state once per simulated second. The frame counter is shared by every run loop,
 * so timings and printouts carry on across the steps.
 */
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace NadoFundo
{
    // The host's part: the loader's, the game's and the engine's.
    public static class Programa
    {
        /// <summary>
        /// Water level and starting height; the ground goes 8 below it, at 22.
        /// </summary>
        public const float Agua = 30f;
        const int QuadrosPorSegundo = 50;

        public static readonly MethodInfo FixedUpdate = Mensagem(typeof(Character), "FixedUpdate");
        static readonly MethodInfo LateUpdate = Mensagem(typeof(Player), "LateUpdate");
        /// <summary>
        /// Frames run since start and never reset; Segundos counts its end from it and Mostrar
        /// turns it into seconds.
        /// </summary>
        static int quadros;

        // The loader and the engine call private methods by name.
        static MethodInfo Mensagem(Type tipo, string nome)
        {
            return tipo.GetMethod(nome, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        public static void CarregarPlugin()
        {
            // Each call builds a new Plugin, whose base constructor opens its settings file, and
            // then runs Awake on it.
            Mensagem(typeof(Plugin), "Awake").Invoke(new Plugin(), null);
        }

        public static Player CriarJogador(float nivel)
        {
            Player jogador = new Player();
            jogador.m_skillLevels[Skills.SkillType.Swim] = nivel;
            jogador.m_waterLevel = Agua;
            jogador.transform.position = new Vector3(0f, Agua, 0f);
            // Only the player set here counts as local, and each call replaces the previous one.
            Player.m_localPlayer = jogador;
            Physics.groundHeights.Clear();
            Physics.groundHeights.Add(Agua - 8f);
            // The player's collider, on the characters' layer.
            jogador.gameObject.layer = 9;
            // The player is the only body, so a ray cast from inside it skips it and finds the
            // ground at 22.
            Physics.bodies.Clear();
            Physics.bodies.Add(jogador);
            return jogador;
        }

        public static void Quadro(Player jogador)
        {
            // Set before every step because the engine's deltaTime starts at 0 and nothing else
            // here sets it.
            Time.deltaTime = 1f / QuadrosPorSegundo;
            FixedUpdate.Invoke(jogador, null);
            LateUpdate.Invoke(jogador, null);
        }

        static void Jogar(Player jogador, Func<bool> enquanto)
        {
            while (enquanto())
            {
                Quadro(jogador);
                if (++quadros % QuadrosPorSegundo == 0) Mostrar(jogador);
            }
        }

        static void Segundos(Player jogador, int segundos)
        {
            // An absolute end frame: called at frame 100 with 2 seconds, it runs until quadros
            // reaches 200.
            int fim = quadros + segundos * QuadrosPorSegundo;
            Jogar(jogador, () => quadros < fim);
        }

        static void Mostrar(Player jogador)
        {
            float altura = jogador.transform.position.y;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "{0,5:0.00}s  depth {1,5:0.00}  height {2,6:0.00}  speed {3,5:0.00}  stamina {4,6:0.00}  health {5,6:0.00}  fog {6} {7:0.000}",
                quadros / (float)QuadrosPorSegundo, jogador.m_waterLevel - altura, altura, jogador.GetVelocity().magnitude,
                jogador.GetStamina(), jogador.GetHealth(), RenderSettings.fog ? "on" : "off", RenderSettings.fogDensity));
        }

        public static void Main(string[] args)
        {
            float nivel = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 50f;
            CarregarPlugin();
            Player jogador = CriarJogador(nivel);

            float antes = jogador.GetSkillLevel(Skills.SkillType.Swim);
            jogador.RaiseSkill(Skills.SkillType.Swim, 1f);
            Console.WriteLine("1. XP: RaiseSkill(Swim, 1) takes Swim from {0} to {1}", antes, jogador.GetSkillLevel(Skills.SkillType.Swim));

            Console.WriteLine("2. Swimming forward");
            jogador.m_moveDir = new Vector3(0f, 0f, 1f);
            Segundos(jogador, 2);

            Console.WriteLine("3. Diving: Ctrl held, looking down");
            Input.keysHeld.Add(KeyCode.LeftControl);
            jogador.m_lookDir = Vector3.down;
            // The dive ends when the ground stops the depth growing.
            float profundidade = -1f;
            Jogar(jogador, () =>
            {
                // Starting at -1 lets the first check pass at depth 0; the loop stops right after
                // the first frame that does not deepen the dive.
                bool cresce = MergulhoPatch.Profundidade > profundidade;
                profundidade = MergulhoPatch.Profundidade;
                return cresce;
            });

            Console.WriteLine("4. Staying down until stamina runs out");
            Input.keysHeld.Clear();
            // Waits while breath lasts, but also stops if the depth has gone back to 0; three more
            // seconds follow.
            Jogar(jogador, () => jogador.GetStamina() > 0f && MergulhoPatch.Profundidade > 0f);
            Segundos(jogador, 3);

            Console.WriteLine("5. Rising: Space held");
            Input.keysHeld.Add(KeyCode.Space);
            Jogar(jogador, () => jogador.transform.position.y < jogador.m_waterLevel);

            Console.WriteLine("6. Floating still");
            Input.keysHeld.Clear();
            jogador.m_moveDir = new Vector3(0f, 0f, 0f);
            Segundos(jogador, 3);
        }
    }
}
