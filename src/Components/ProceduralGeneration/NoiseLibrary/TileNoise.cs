using System;
using UnityEngine;

namespace Components.ProceduralGeneration.NoiseLibrary
{
    /// <summary>
    /// Structure contenant les informations relatives à une couche de bruit 2D.
    /// Utilisée pour générer un calque de type de tuile avec une densité définie.
    /// </summary>
    [Serializable]
    internal struct TileNoise
    {
        /// <summary>
        /// Densité du bruit appliquée lors de la génération de cette couche.
        /// Valeur comprise entre 0 et 1, représentant le pourcentage de remplissage.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        public float NoiseDensity;
        
        /// <summary>
        /// The tile type this layer places. Each TileNoise pairs one type with its own density.
        /// </summary>
        public ETileType TileType;

        /// <summary>
        /// Constructeur permettant d'initialiser la structure avec des valeurs spécifiques.
        /// </summary>
        /// <param name="InNoiseDensity">Densité du bruit à utiliser.</param>
        public TileNoise(float InNoiseDensity, ETileType inETileType)
        {
            // The Range attribute only limits the Inspector. Values passed to this constructor are
            // not clamped.
            NoiseDensity = InNoiseDensity;
            TileType = inETileType;
        }
    }
}
