/*
 * Attaches one value of any type to an edge alongside its endpoints.
 */
namespace Utils.Graph
{
    public class EnrichedEdge<T> : Edge
    {
        public T Data { get; set; }

        public EnrichedEdge(int from, int to, T data) : base(from, to)
        {
            this.Data = data;
        }
    }
}
