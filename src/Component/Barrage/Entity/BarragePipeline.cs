using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Melvorio.WPF.UIControls.Component.Barrage.Entity
{
    /// <summary>
    /// 弹幕管道
    /// </summary>
    public class BarragePipeline
    {
        /// <summary>
        /// This is the key in the view's lane dictionary and must equal the lane animation's Name.
        /// TranslateX holds the scrolled distance as a positive number, and a LastBarrageX of 0
        /// marks the lane free for new comments.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 管道布局
        /// </summary>
        public Canvas PipelineView { get; set; }

        /// <summary>
        /// 当前弹幕个数
        /// </summary>
        public int CurrentBarrageCount { get; set; }


        /// <summary>
        /// 管道总长度
        /// </summary>
        public double TotalLenght { get; set; }

        /// <summary>
        /// 管道平移距离
        /// </summary>
        public double TranslateX { get; set; }

 

        /// <summary>
        /// 最后弹幕的x坐标
        /// </summary>
        public double LastBarrageX { get; set; }

        /// <summary>
        /// 最后弹幕的宽度
        /// </summary>
        public double LastBarrageWidth { get; set; }

        /// <summary>
        /// 动画
        /// </summary>
        public Storyboard Story { get; set; }
    }
}
