using Xunit;

namespace PowerLogic.Tests
{
	public class GraphTests
	{
		[Fact]
		public void FindByValueAndNeighbors()
		{
			var a = new InductorNode<string>("a");
			var b = new InductorNode<string>("b");
			Assert.Empty(a.Neighbors);
			a.Neighbors.Add(b);
			Assert.Same(a.Neighbors, a.neighbors);
			Assert.Same(b, a.Neighbors.FindByValue("b"));
			Assert.Null(a.Neighbors.FindByValue("c"));
			// Null entries of a sized list and a node with no value are passed over.
			Assert.Same(b, new NodeList<string>(2) { new InductorNode<string>(), b }.FindByValue("b"));
		}

		[Fact]
		public void EveryMapGetsAnInductorManager()
		{
			Assert.NotNull(new Colony(5).Map.GetComponent<InductorManager>());
		}
	}
}
