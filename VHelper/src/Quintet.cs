/*
 * Five values kept side by side: the first is the item itself (a node in NetworkODMESession's
 * bounding-box filter), the other four are read back in order through GetSecond to GetFifth.
 */
internal sealed class Quintet<T1, T2, T3, T4, T5>
{
    private readonly T2 second;
    private readonly T3 third;
    private readonly T4 fourth;
    private readonly T5 fifth;

    public Quintet(T1 node, T2 second, T3 third, T4 fourth, T5 fifth)
    {
        Node = node;
        this.second = second;
        this.third = third;
        this.fourth = fourth;
        this.fifth = fifth;
    }

    public T1 Node { get; }

    public T2 GetSecond() => second;

    public T3 GetThird() => third;

    public T4 GetFourth() => fourth;

    public T5 GetFifth() => fifth;
}
