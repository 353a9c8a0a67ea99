using System.Threading;
using Components.ProceduralGeneration;
using PelraRix.Utility.RandomService;
using UnityEngine;

namespace PelraRix.Grid
{
    /// <summary>
    /// Where the game starts: on Start it builds its grid and runs its generation method asset on it.
    /// </summary>
    public class BaseGridGenerator : MonoBehaviour
    {
        [Header("Generation")]
        [SerializeField] public ProceduralGenerationMethod GenerationMethod;
        [SerializeField] public int Seed = 1234;
        // Milliseconds awaited before each split, to watch the generation step by step.
        [SerializeField] public int StepDelay;

        [Header("Grid")]
        [SerializeField] public int GridWidth = 32;
        [SerializeField] public int GridLenght = 32;

        public Grid Grid { get; private set; }

        private void Start()
        {
            // The grid starts at the generator's own position.
            Grid = new Grid(GridWidth, GridLenght, transform.position);
            GenerationMethod.Generate(this, new RandomService(Seed), CancellationToken.None);
        }

        public void AddGridObjectToCell(Cell InCell, GridObjectTemplate InTemplate, bool overrideExisting)
        {
            if (InCell.GridObject != null && !overrideExisting)
                return;

            InCell.GridObject = InTemplate;
        }
    }
}
