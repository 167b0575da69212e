// Builds the tool scenes that the game never loads itself and an editor opens on their own (--scene NAME):
// "Basics" and "Sequences", DOTween's sample scripts with the cubes they move.
using UnityEngine;

namespace Example {
    static class ToolScenes {
        public static void Register () {
            Engine.RegisterScene("Basics", BuildBasics);
            Engine.RegisterScene("Sequences", BuildSequences);
        }

        static Transform Cube (string name, Vector3 position) {
            GameObject cube = Kit.Node(name, null, position);
            cube.Add<MeshRenderer>().sharedMaterial = Kit.Material(name);
            return cube.transform;
        }

        static void BuildBasics () {
            Basics basics = Kit.Node("Basics").Add<Basics>();
            basics.cubeA = Cube("Cube A", new Vector3(-1f, 0f, 0f));
            basics.cubeB = Cube("Cube B", new Vector3(2f, 0f, 0f));
        }

        static void BuildSequences () {
            Kit.Node("Sequences").Add<Sequences>().target = Cube("Cube", new Vector3(-2f, 0f, 0f));
        }
    }
}
