namespace Melvorio.WPF.UIControls.Interfaces
{
    /// <summary>
    /// 实体绑定
    /// </summary>
    /// <typeparam name="T">绑定类型</typeparam>
    public interface IBindModel<T>
    {
        /// <summary>
        /// 实体
        /// </summary>
        T DataModel { get; set; }

        /// <summary>
        /// 绑定实体
        /// </summary>
        /// <param name="model"></param>
        void BindModel(T model);
    }
}
