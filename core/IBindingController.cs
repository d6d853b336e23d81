namespace EnCore
{
    /// <summary>
    /// What <see cref="FrameBinder"/> needs of a binder, whatever its view and frame types.
    /// </summary>
    internal interface IBindingController
    {
        object Frame { get; }

        bool TryBind(object view, object frame);

        void Unbind();
    }
}
