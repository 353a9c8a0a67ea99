using System.Collections.Generic;
using PelraRix.Grid;
using PelraRix.Utility.RandomService;
using PelraRix.Utility;
using UnityEngine;
using Cysharp.Threading.Tasks;
using PelraRix.ScriptableObjectDatabase;

namespace DD {

    /// <summary>
    /// One node of the split tree. A node is either a leaf that holds a room, or an internal node
    /// with exactly two children; it is never both.
    /// </summary>
    [System.Serializable]
    public class DDBSPNode
    {
        [SerializeField]
        private DDRoom Room;
        [SerializeField]
        private bool bIsLeaf;
        [SerializeField]
        public RectInt NodeArea { get; private set; }

        private readonly DeepDarkness_BSP MyBSP;
        private DDBSPNode _child1;
        private DDBSPNode _child2;

        public DDBSPNode(DeepDarkness_BSP InBSP, RectInt nodeArea)
        {
            MyBSP = InBSP;
            NodeArea = nodeArea;
        }

        public void SetArea(ref RectInt InArea) => NodeArea = InArea;

        public void SetRoom(DDRoom InRoom) => Room = InRoom;

        public DeepDarkness_BSP GetBSP() => MyBSP;

        public bool IsLeaf => bIsLeaf;

        /// <summary>
        /// Splits this area in two and recurses, or makes it a leaf and places its room. Children
        /// are awaited one after the other, so the first subtree is fully built before the second
        /// one starts, and random draws always come in the same order.
        /// </summary>
        public async UniTask Split()
        {
            // ⏱️ Délai pour visualiser les étapes de génération
            await UniTask.Delay(MyBSP.GridGenerator.StepDelay);

            // 🔧 Valeurs temporaires pour les deux moitiés créées
            RectInt firstSplit = new RectInt(), secondSplit = new RectInt();

            // ✅ Flag : a-t-on trouvé une coupe valide ?
            bool bSplitSucceeded = false;

            // 🔁 On tente un certain nombre de fois de trouver une coupe valide
            for (int attempt = 0; attempt < MyBSP.MaxSplitAttempt; attempt++)
            {
                // 🎲 Décide aléatoirement si on coupe horizontalement ou verticalement
                bool bSplitHorizontally = MyBSP.RandomService.Chance(MyBSP.HorizontalSplitChance);

                // 🎯 Détermine un ratio de coupe aléatoire (ex : 0.4 → 0.6)
                float splitRatio = MyBSP.RandomService.Range(MyBSP.SplitRatio.x, MyBSP.SplitRatio.y);

                // 🔪 Coupe horizontale
                if (bSplitHorizontally)
                {
                    // Despite the name, this cuts the width: the two halves sit side by side along
                    // x.
                    if (CanSplitHorizontally(splitRatio, out firstSplit, out secondSplit))
                    {
                        bSplitSucceeded = true;
                        break;
                    }
                }
                // 🔪 Coupe verticale
                else
                {
                    // This cuts the height: the two halves are stacked along y.
                    if (CanSplitVertically(splitRatio, out firstSplit, out secondSplit))
                    {
                        bSplitSucceeded = true;
                        break;
                    }
                }
            }

            // ❌ Si on échoue à couper, on marque cette feuille comme terminale
            if (!bSplitSucceeded)
            {
                // A node becomes a leaf only after every attempt fails. An area smaller than
                // LeafMinSize on either axis can never split, so it always ends up here.
                bIsLeaf = true;
                MyBSP.PlaceRoom(this); // 📦 Place la salle ici (feuille BSP)
                return;
            }

            // ✅ On crée les deux branches enfants
            _child1 = new DDBSPNode(MyBSP, firstSplit);
            // The split is accepted only when both halves meet LeafMinSize, so every leaf is at
            // least that size.
            await _child1.Split();

            _child2 = new DDBSPNode(MyBSP, secondSplit);
            await _child2.Split();
        }

        // ################################################ PRIVATES
        private bool CanSplitHorizontally(float splitRatio, out RectInt firstSplit, out RectInt secondSplit)
        {
            // Example: width 20 and ratio 0.4 give a cut at 8, so the halves are 8 and 12 wide.
            // Mathf.RoundToInt rounds .5 to the even number, so 12.5 gives 12.
            int splitPosX = Mathf.RoundToInt(NodeArea.width * splitRatio);

            int firstSplitWidth = splitPosX;
            int firstSplitHeight = NodeArea.height;
            firstSplit = new RectInt(NodeArea.xMin, NodeArea.yMin, firstSplitWidth, firstSplitHeight);

            int secondSplitWidth = NodeArea.width - splitPosX;
            int secondSplitHeight = NodeArea.height;
            secondSplit = new RectInt(NodeArea.xMin + splitPosX, NodeArea.yMin, secondSplitWidth, secondSplitHeight);

            // The height is copied unchanged, so only the width check can fail for an area that
            // already meets the minimum height.
            if (firstSplit.width < MyBSP.LeafMinSize.x || firstSplit.height < MyBSP.LeafMinSize.y)
                return false;
            if (secondSplit.width < MyBSP.LeafMinSize.x || secondSplit.height < MyBSP.LeafMinSize.y)
                return false;

            return true;
        }

        private bool CanSplitVertically(float splitRatio, out RectInt firstSplit, out RectInt secondSplit)
        {
            int splitposY = Mathf.RoundToInt(NodeArea.height * splitRatio);

            int firstSplitWidth = NodeArea.width;
            int firstSplitHeight = splitposY;
            firstSplit = new RectInt(NodeArea.xMin, NodeArea.yMin, firstSplitWidth, firstSplitHeight);

            int secondSplitWidth = NodeArea.width;
            int secondSplitHeight = NodeArea.height - splitposY;
            secondSplit = new RectInt(NodeArea.xMin, NodeArea.yMin + splitposY, secondSplitWidth, secondSplitHeight);

            if (firstSplit.width < MyBSP.LeafMinSize.x || firstSplit.height < MyBSP.LeafMinSize.y)
                return false;
            if (secondSplit.width < MyBSP.LeafMinSize.x || secondSplit.height < MyBSP.LeafMinSize.y)
                return false;

            return true;
        }

        private List<DDBSPNode> GetAllLeaves()
        {
            List<DDBSPNode> leaves = new List<DDBSPNode>();

            // Cas 1 : feuille → on retourne ce nœud seul
            if (this.bIsLeaf)
            {
                leaves.Add(this);
                return leaves;
            }

            // Cas 2 : nœud interne → récupérer les feuilles des deux enfants
            if (_child1 != null)
                leaves.AddRange(_child1.GetAllLeaves());

            if (_child2 != null)
                leaves.AddRange(_child2.GetAllLeaves());

            return leaves;
        }

        /// <summary>
        /// Each internal node adds one link between its two subtrees. With N leaves this makes N-1
        /// links, which joins every room into a single tree of connections.
        /// </summary>
        public void ConnectSisters()
        {
            // Si le nœud actuel n’a pas d’enfants, on s’arrête : c’est une feuille seule, rien à connecter.
            if (_child1 == null || _child2 == null)
                return;

            // On connecte les feuilles les plus proches entre les deux enfants du nœud
            ConnectNodes(_child1, _child2);

            // 👇 On descend dans chaque enfant pour faire les connexions au niveau inférieur
            _child1.ConnectSisters();
            _child2.ConnectSisters();
        }

        /// <summary>
        /// Links the single closest pair of leaves, one taken from each subtree. Ties keep the
        /// first pair found.
        /// </summary>
        private void ConnectNodes(DDBSPNode NodeA, DDBSPNode NodeB)
        {
            // 🔍 Étape 1 : on récupère toutes les feuilles sous chaque enfant
            // Par exemple : Left → [L1, L2], Right → [R1, R2]
            List<DDBSPNode> leavesA = NodeA.GetAllLeaves();
            List<DDBSPNode> leavesB = NodeB.GetAllLeaves();

            // 🔁 Étape 2 : on cherche la paire de feuilles les plus proches (une de chaque enfant)
            float minDistance = float.MaxValue;
            DDBSPNode closestA = null;
            DDBSPNode closestB = null;

            foreach (DDBSPNode leafA in leavesA)
            {
                foreach (DDBSPNode leafB in leavesB)
                {
                    // 📏 Distance entre les centres des deux zones
                    Vector2 centerA = leafA.NodeArea.GetFloatCenter();
                    Vector2 centerB = leafB.NodeArea.GetFloatCenter();
                    float dist = Vector2.Distance(centerA, centerB);

                    // The comparison is strict, so the pair kept in a tie depends on the order of
                    // the leaves.
                    if (dist < minDistance)
                    {
                        minDistance = dist;
                        closestA = leafA;
                        closestB = leafB;
                    }
                }
            }

            // 🚨 Sécurité : si on n’a trouvé aucun couple valide, on sort
            if (closestA == null || closestB == null)
                return;

            // 🧭 Étape 3 : calculer la direction entre les deux feuilles choisies
            Vector2 centerFinalA = closestA.NodeArea.GetFloatCenter();
            Vector2 centerFinalB = closestB.NodeArea.GetFloatCenter();
            Vector2 finalDirection = centerFinalB - centerFinalA;

            // 📡 Étape 4 : déterminer les côtés réels pour les relier
            ERoomNeighborSide AtoBSide = this.CheckNeighborDirection(closestA, closestB);
            // The side from B back to A is the opposite of the side from A to B, so both rooms
            // agree on the door they share.
            ERoomNeighborSide BtoASide = DDRoom.ReverseNeighborSide(AtoBSide);

            // ✅ Étape 5 : appeler AddNeighbor dans les deux sens
            bool firstLink = closestA.Room.AddNeighbor(AtoBSide, closestB.Room);
            bool secondLink = closestB.Room.AddNeighbor(BtoASide, closestA.Room);

            Debug.Log(
                $"<b>[ConnectNodes]</b> 🔗 Connecting Closest Nodes\n" +
                $"• Center A: {centerFinalA} | Room: {(closestA.Room != null ? closestA.Room.name : "null")}\n" +
                $"• Center B: {centerFinalB} | Room: {(closestB.Room != null ? closestB.Room.name : "null")}\n" +
                $"• Distance: {minDistance:F2}\n" +
                $"• Direction vector: {finalDirection} (x:{finalDirection.x:F2}, y:{finalDirection.y:F2})\n" +
                $"• Neighbor Side A→B: <color=orange>{AtoBSide}</color>\n" +
                $"• Neighbor Side B→A: <color=orange>{BtoASide}</color>\n" +
                $"• New link: {firstLink & secondLink}");   

            // 📈 Étape 6 : incrémenter le compteur de liens
            if (firstLink)
                closestA.Room.IncreaseLinksCount();
            if (secondLink)
                closestB.Room.IncreaseLinksCount();
        }

        /// <summary>
        /// Builds an L-shaped corridor between two centres. The corner is at (B.x, A.y) when it
        /// starts horizontal, or at (A.x, B.y) when it starts vertical. Both segments include the
        /// corner cell, so that cell gets the corridor twice.
        /// </summary>
        private void CreateDogLegCorridor(DDBSPNode NodeA, DDBSPNode NodeB)
        {
            // 🎲 Détermine aléatoirement si le tunnel commence par une ligne horizontale ou verticale
            bool bStartWithHorizontal = this.MyBSP.RandomService.Chance(0.5f);

            // 📏 Récupère les centres des deux nœuds (en coordonnées de grille)
            Vector2Int centerA = NodeA.NodeArea.GetCenter();
            Vector2Int centerB = NodeB.NodeArea.GetCenter();

            // ✅ Crée une ligne droite en fonction de l'orientation choisie


            if (bStartWithHorizontal)
            {
                CreateHorizontalCorridor(centerA.x, centerB.x, centerA.y);
                CreateVerticalCorridor(centerA.y, centerB.y, centerB.x);
            }
            else
            {
                CreateVerticalCorridor(centerA.y, centerB.y, centerA.x);
                CreateHorizontalCorridor(centerA.x, centerB.x, centerB.y);
            }
        }

        private void CreateHorizontalCorridor(int x1, int x2, int y)
        {
            int minX = Mathf.Min(x1, x2);
            int maxX = Mathf.Max(x1, x2);

            // Both ends are included. Cells outside the grid are skipped, so a corridor can have
            // gaps instead of throwing.
            for (int x = minX; x <= maxX; x++)
            {
                if (!MyBSP.GridGenerator.Grid.TryGetCellByCoordinates(x, y, out Cell currentCell))
                {
                    continue;
                }
                GridObjectTemplate template = ScriptableObjectDatabase.GetScriptableObject<GridObjectTemplate>("Corridor");
                MyBSP.GridGenerator.AddGridObjectToCell(currentCell, template, false);
            }
        }

        private void CreateVerticalCorridor(int y1, int y2, int x)
        {
            int minY = Mathf.Min(y1, y2);
            int maxY = Mathf.Max(y1, y2);

            for (int y = minY; y <= maxY; y++)
            {
                if (!MyBSP.GridGenerator.Grid.TryGetCellByCoordinates(x, y, out Cell currentCell))
                {
                    continue;
                }

                GridObjectTemplate template = ScriptableObjectDatabase.GetScriptableObject<GridObjectTemplate>("Corridor");
                MyBSP.GridGenerator.AddGridObjectToCell(currentCell, template, false);
            }
        }




        /// <summary>
        /// The offset is added and then taken away again, so directionToB is simply centre B minus
        /// centre A. Example: centres (5,5) and (15,8) give (10,3), which is Right.
        /// </summary>
        private ERoomNeighborSide CheckNeighborDirection(DDBSPNode NodeA, DDBSPNode NodeB)
        {
            // 1. Centre du node A
            Vector2 centerA = NodeA.NodeArea.GetFloatCenter();

            // 2. Offset du centre A par rapport à sa position (donc centreA - positionA)
            Vector2 offsetA = centerA - NodeA.NodeArea.position;

            // 3. Centre de B moins la position de A, puis soustraire l’offset de A
            Vector2 directionToB = (NodeB.NodeArea.GetFloatCenter() - NodeA.NodeArea.position) - offsetA;

            // ⚠️ Vecteurs quasi alignés sur un axe : côté direct
            if (Mathf.Abs(directionToB.x) < 0.01f)
                return directionToB.y > 0 ? ERoomNeighborSide.Top : ERoomNeighborSide.Bottom;

            // Within 0.01 of an axis, the sign on the other axis alone picks the side.
            if (Mathf.Abs(directionToB.y) < 0.01f)
                return directionToB.x > 0 ? ERoomNeighborSide.Right : ERoomNeighborSide.Left;

            // ✅ Test dans les 4 quadrants
            if (directionToB.x > 0 && directionToB.y > 0)
                return directionToB.x > directionToB.y ? ERoomNeighborSide.Right : ERoomNeighborSide.Top;

            if (directionToB.x > 0 && directionToB.y < 0)
                return directionToB.x > Mathf.Abs(directionToB.y) ? ERoomNeighborSide.Right : ERoomNeighborSide.Bottom;

            if (directionToB.x < 0 && directionToB.y < 0)
                return directionToB.x < directionToB.y ? ERoomNeighborSide.Left : ERoomNeighborSide.Bottom;

            // This is the remaining quadrant, x < 0 and y > 0, and it also covers exact ties with
            // zero that the checks above let through.
            return Mathf.Abs(directionToB.x) > directionToB.y ? ERoomNeighborSide.Left : ERoomNeighborSide.Top;
        }


    }
}
