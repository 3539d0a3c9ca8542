/*
 * Two observed moves from node 0 are bound to the graph: a short rise to node 1 and a drop to node
 * 2. Bind adds an edge for each in that order and records it among the candidates.
 * TraversalProofVerifier.Apply then marks each candidate edge verified or not from the current
 * force, skill and stamina. Each call recomputes the flags, so a later call can clear an edge that
 * an earlier one verified.
 */
using System.Collections.Generic;
using Xunit;

namespace DungeonGuide.Tests;

public class TraversalProofTests
{
    [Fact]
    public void ProofVerifiesOnlyWithNoMoreForceSkillAndStaminaForAJump()
    {
        var graph = new NavGraph();
        graph.Nodes.Add(new NavNode(new Point(0, 0, 0)));
        graph.Nodes.Add(new NavNode(new Point(3, 0.5f, 0)));
        graph.Nodes.Add(new NavNode(new Point(3, -3, 3)));
        var candidates = new Dictionary<(string, string), NavEdge>();
        // The endpoints lie a little off nodes 0 and 1, and Bind still accepts them.
        var jump = new TraversalProof { from = new Point(0.2f, 0, 0), to = new Point(3, 0.4f, 0.1f), jumpForce = 10, jumpSkill = 0.2f };
        var drop = new TraversalProof { from = new Point(0, 0, 0), to = new Point(3, -3, 3), jumpForce = 10, jumpSkill = 0.2f };
        Assert.True(ObservedTraversalBinding.Bind(graph, candidates, jump, 0, 1));
        Assert.True(ObservedTraversalBinding.Bind(graph, candidates, drop, 0, 2));
        var jumpEdge = graph.Nodes[0].Edges[0];
        var dropEdge = graph.Nodes[0].Edges[1];
        var proofs = new List<TraversalProof> { jump, drop };
        var verifier = new TraversalProofVerifier();

        // With force 8, below the 10 both proofs recorded, even the drop stays unverified.
        verifier.Apply(candidates, proofs, 8, 0.2f, 100, 10);
        Assert.False(jumpEdge.Verified);
        Assert.False(dropEdge.Verified);
        // With skill 0.1, below the recorded 0.2, the jump fails although the force matches.
        verifier.Apply(candidates, proofs, 10, 0.1f, 100, 10);
        Assert.False(jumpEdge.Verified);
        verifier.Apply(candidates, proofs, 10, 0.2f, 100, 10);
        Assert.True(jumpEdge.Verified);
        Assert.True(dropEdge.Verified);
        // Without the stamina for a jump only the drop stays routable.
        verifier.Apply(candidates, proofs, 12, 0.5f, 5, 10);
        Assert.False(jumpEdge.Verified);
        Assert.True(dropEdge.Verified);
        verifier.Reset();
        Assert.False(dropEdge.Verified);
    }

    [Fact]
    public void CandidateWithoutProofStaysUnverified()
    {
        var graph = new NavGraph();
        graph.Nodes.Add(new NavNode(new Point(0, 0, 0)));
        graph.Nodes.Add(new NavNode(new Point(3, 0, 0)));
        graph.Connect(0, 1, PassageKind.Jump, false, false);
        var edge = graph.Nodes[0].Edges[0];
        var candidates = new Dictionary<(string, string), NavEdge> { [(graph.Nodes[0].Key, graph.Nodes[1].Key)] = edge };
        // This proof runs parallel to the edge but 5 units to the side, so it matches neither
        // endpoint and verifies nothing.
        var elsewhere = new TraversalProof { from = new Point(0, 0, 5), to = new Point(3, 0, 5), jumpForce = 1 };
        new TraversalProofVerifier().Apply(candidates, new List<TraversalProof> { elsewhere }, 10, 1, 100, 10);
        Assert.False(edge.Verified);
    }
}
