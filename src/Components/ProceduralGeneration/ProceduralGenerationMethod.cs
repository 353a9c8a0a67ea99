using System.Threading;
using Cysharp.Threading.Tasks;
using PelraRix.Grid;
using PelraRix.Utility.RandomService;
using UnityEngine;

namespace Components.ProceduralGeneration
{
    /// <summary>
    /// A generation asset that a BaseGridGenerator runs on its grid.
    /// </summary>
    public abstract class ProceduralGenerationMethod : ScriptableObject
    {
        public BaseGridGenerator GridGenerator { get; private set; }
        public RandomService RandomService { get; private set; }

        protected Grid Grid => GridGenerator.Grid;

        public async UniTask Generate(BaseGridGenerator InGridGenerator, RandomService InRandomService, CancellationToken cancellationToken)
        {
            GridGenerator = InGridGenerator;
            RandomService = InRandomService;
            await ApplyGeneration(cancellationToken);
        }

        protected abstract UniTask ApplyGeneration(CancellationToken cancellationToken);
    }
}
