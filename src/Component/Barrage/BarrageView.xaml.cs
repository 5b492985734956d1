/*
 * Runs a scrolling-comment overlay. The control is split into horizontal lanes, each a Canvas
 * twice the container width that a repeating storyboard slides left. Each animation's progress
 * callback copies the lane's scroll distance into its BarragePipeline. GetAppropriatePipeline uses
 * that distance to pick a lane with room, and AddBarrage places an element at that lane's current
 * right visible edge. A one-second timer, started on Loaded, removes elements that have scrolled
 * past the left edge and raises OnRemoveBarrage for each. CreatePipeline must run once the control
 * has a size, before any lane is requested.
 */
using Melvorio.WPF.UIControls.Component.Barrage.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Melvorio.WPF.UIControls.Component.Barrage
{
    public partial class BarrageView : UserControl
    {
        /// <summary>
        /// 管道高度
        /// </summary>
        public double PipelineHeight
        {
            get
            {
                return piplineHeight;
            }set
            {
                // Lane layout changes only at the next CreatePipeline, but AddBarrage reads this
                // on every call to centre new elements vertically.
                this.piplineHeight = value;
            }
        }

        /// <summary>
        /// 弹幕运行时间
        /// </summary>
        public double RuningTime
        {
            get
            {
                return runingTime
                    ;
            }
            set
            {
                // In seconds; each lane's loop duration is drawn from the whole seconds in [0.7 ×
                // RuningTime, RuningTime), so the default 70 gives 49 to 69 seconds.
                runingTime = value;
            }
        }

        /// <summary>
        /// 管道高度
        /// </summary>
        private double piplineHeight = 30;

        /// <summary>
        /// 弹幕运行时间
        /// </summary>
        private double runingTime = 70;

        /// <summary>
        /// 管道管理时间控件
        /// </summary>
        private DispatcherTimer pipeManageTime = null;

        /// <summary>
        /// 管道集合
        /// </summary>
        private List<BarragePipeline> listBarragePipeline = new List<BarragePipeline>();

        /// <summary>
        /// 管道字典
        /// </summary>
        private Dictionary<string, BarragePipeline> dictPipeline = new Dictionary<string, BarragePipeline>();

        /// <summary>
        /// 容器宽度
        /// </summary>
        private double containerWidth = 0;

        /// <summary>
        /// 容器高度
        /// </summary>
        private double containerHeight = 0;

        /// <summary>
        /// 弹幕布
        /// </summary>
        public BarrageView()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// 生成管道
        /// </summary>
        public void CreatePipeline()
        {
            // Rebuilds every lane from scratch, dropping any comments shown so far; the lane list,
            // dictionary and counters are reset with it, and the old lanes' storyboards are removed.
            pipelineContainer.Children.Clear();

            // An explicit Height wins; otherwise ActualHeight is used, which is 0 before layout
            // and then yields no lanes.
            containerHeight = this.Height;
            if ((double.IsNaN(containerHeight) || containerHeight <= 0))
            {
                containerHeight = this.ActualHeight;
            }

            // Truncates, so a leftover strip stays empty: 200 / 30 = 6.67 gives 6 lanes and 20
            // unused pixels.
            int itemCount = (int)(containerHeight / PipelineHeight);

            double top = 0;

            double left = 0;

            foreach (var pipeline in listBarragePipeline)
            {
                pipeline.Story.Remove(this);
            }

            listBarragePipeline.Clear();

            dictPipeline.Clear();

            containerWidth = this.Width;

            if ((double.IsNaN(containerWidth) || containerWidth <= 0))
            {
                containerWidth = this.ActualWidth;
            }

            for (int i = 0; i < itemCount; i++)
            {
                Canvas pipeVew = new Canvas();
                pipeVew.Height = PipelineHeight;
                // Double width leaves an off-screen right half where new comments start before
                // they scroll in.
                pipeVew.Width = containerWidth * 2;
                pipeVew.SetValue(Canvas.TopProperty, top);
                pipeVew.SetValue(Canvas.LeftProperty, left);

                var translateTransform = new TranslateTransform();
                pipeVew.RenderTransform = translateTransform;


                pipelineContainer.Children.Add(pipeVew);

                DoubleAnimation animo = new DoubleAnimation();
                animo.From = 0;
                animo.To = -pipeVew.Width;
                // Seeding by lane index gives lanes different speeds, and lane i gets the same
                // speed on every rebuild with the same RuningTime.
                animo.Duration = TimeSpan.FromSeconds(new Random(i).Next((int)(RuningTime * 0.7), (int)RuningTime));
                // The timeline name is the key the progress handler uses to find this lane in
                // dictPipeline.
                animo.Name = "Animation" + i;
                animo.RepeatBehavior = RepeatBehavior.Forever;
                animo.CurrentTimeInvalidated += Animo_CurrentTimeInvalidated;
                var Paths = new DependencyProperty[] { UIElement.RenderTransformProperty, TranslateTransform.XProperty };

                Storyboard story = new Storyboard();
                story.Children.Add(animo);
                Storyboard.SetTarget(animo, pipeVew);
                // "(0).(1)" resolves to RenderTransform, then TranslateTransform.X on the
                // transform assigned above.
                Storyboard.SetTargetProperty(animo, new PropertyPath("(0).(1)", Paths));

                BarragePipeline pipeLine = new BarragePipeline();
                pipeLine.Name = "Animation" + i;
                pipeLine.TotalLenght = pipeVew.Width;               
                pipeLine.PipelineView = pipeVew;
                pipeLine.Story = story;

                listBarragePipeline.Add(pipeLine);
                dictPipeline.Add(pipeLine.Name, pipeLine);

                // Starting it as controllable with this control is what lets Remove, Pause and
                // Resume act on it later.
                story.Begin(this, true);
                top += piplineHeight;
            }
        }

        /// <summary>
        /// 动画进度事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Animo_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            var clock = (sender as AnimationClock);
            // A stopped or removed clock reports with no progress, and its lane may be gone.
            if (!clock.CurrentProgress.HasValue)
            {
                return;
            }
            var playLine = dictPipeline[clock.Timeline.Name];
            // Stored as a positive distance from 0 up to TotalLenght, while the canvas itself is
            // shifted by the negative of it. In canvas coordinates the visible window is therefore
            // [TranslateX, TranslateX + containerWidth].
            playLine.TranslateX = playLine.TotalLenght * clock.CurrentProgress.Value;

        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Stopping the old timer first keeps a repeated Loaded from leaving two cleanup timers
            // ticking.
            pipeManageTime?.Stop();
            pipeManageTime = new DispatcherTimer();
            pipeManageTime.Tick += PipeManageTime_Tick;
            // Elements that have fully left the screen can linger for up to about a second before
            // removal.
            pipeManageTime.Interval = TimeSpan.FromSeconds(1);
            pipeManageTime.Start();
        }

        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            pipeManageTime?.Stop();
        }


        /// <summary>
        /// 管道时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PipeManageTime_Tick(object sender, EventArgs e)
        {
            foreach (var pipeline in listBarragePipeline)
            {

                ClearBarrage(pipeline);

            }
        }

        /// <summary>
        /// 获得适合的管道
        /// </summary>
        /// <returns></returns>
        public BarragePipeline GetAppropriatePipeline()
        {
            List<BarragePipeline> searchPipelien = new List<BarragePipeline>();
            foreach (var item in listBarragePipeline)
            {
                //剩余宽度
                double remainingWidth = containerWidth + item.TranslateX ;
                //初始宽度小于200不显示
                if (remainingWidth > item.TotalLenght- 200)
                {
                    continue;
                }
                //空管道判断条件
                //LastBarrageX = 0:当前管道原来无弹幕或者弹幕已经走完;
                //管道当前宽度>最后弹幕的宽度:尾端脱离屏幕
                if (item.LastBarrageX <= 0)
                {
                    searchPipelien.Add(item);                    
                }
               else if (remainingWidth > item.LastBarrageX + item.LastBarrageWidth)
                {
                    searchPipelien.Add(item);
                    continue;
                }
                else
                {
                   
                }
               
            }

            if (searchPipelien.Count == 0)
            {
                // On the UI thread the lanes cannot move while it sleeps, and with no lanes none
                // can free up, so it returns null instead of waiting.
                if (listBarragePipeline.Count == 0 || CheckAccess())
                {
                    return null;
                }
                System.Threading.Thread.Sleep(1000);
                return GetAppropriatePipeline();
            }
            else if (searchPipelien.Count == 1)
            {
                return searchPipelien[0];
            }
            else
            {
                // When several lanes qualify, one is chosen at random so that comments spread
                // across lanes.
                int index = new Random( DateTime.Now.Millisecond+ searchPipelien.Count).Next(0, searchPipelien.Count);
                return searchPipelien[index];

            }
        }

        /// <summary>
        /// 增加弹幕
        /// </summary>
        /// <param name="pipeline">管道</param>
        /// <param name="element">弹幕元素</param>
        public void AddBarrage(BarragePipeline pipeline, FrameworkElement element)
        {
            //设置X坐标          
            double left = containerWidth+ pipeline.TranslateX;
            //设置Y坐标 
            double top = PipelineHeight / 2 - 20;

            // The provisional top of PipelineHeight / 2 − 20 is replaced below once the real
            // height is known.
            element.SetValue(Canvas.LeftProperty, left);
            element.SetValue(Canvas.TopProperty, top);
           pipeline.PipelineView.Children.Add(element);
                                  
            // Forces a measure so that ActualWidth and ActualHeight are real values, not 0, before
            // they are used.
            element.UpdateLayout();
            // These are recorded for GetAppropriatePipeline's spacing check on this lane.
            pipeline.LastBarrageX = left;
            pipeline.LastBarrageWidth = element.ActualWidth;
            //管道高度/2-实际高度/2
            top = PipelineHeight / 2 - element.ActualHeight / 2;
            // Centres the element in the lane: with a height of 30 and an element height of 20,
            // top is 5.
            element.SetValue(Canvas.TopProperty, top);
            pipeline.CurrentBarrageCount++;


        }

        /// <summary>
        /// 清理过期的弹幕
        /// </summary>
        /// <param name="pipeline"></param>
        private void ClearBarrage(BarragePipeline pipeline)
        {
            // Walks backwards so that removing a child does not shift the indices still to visit.
            for (int i = pipeline.PipelineView.Children.Count - 1; i > -1; i--)
            {
                var element = pipeline.PipelineView.Children[i] as FrameworkElement;
                double barrageX = (double)element.GetValue(Canvas.LeftProperty);
                // The left visible edge is TranslateX. An element at 900 with width 150 is removed
                // once TranslateX exceeds 1050.
                if (Math.Abs(pipeline.TranslateX) > barrageX + element.ActualWidth)
                {
                    RemoveBarrage(pipeline, element);
                }
            }
        }


        /// <summary>
        /// 移除弹幕
        /// </summary>
        /// <param name="pipeline"></param>
        /// <param name="element"></param>
        public void RemoveBarrage(BarragePipeline pipeline, FrameworkElement element)
        {
            pipeline.PipelineView.Children.Remove(element);
            // The count only decreases here, whether the timer or a caller removes the element.
            pipeline.CurrentBarrageCount--;
            if (pipeline.CurrentBarrageCount <= 0)
            {
                // Resetting marks the lane as empty, so GetAppropriatePipeline accepts it without
                // the spacing check.
                pipeline.LastBarrageX = 0;
                pipeline.LastBarrageWidth = 0;
            }
            if (removeCallBack != null)
            {
                // Raised once per removed element, including timed removals from ClearBarrage.
                removeCallBack();
            }
            Console.WriteLine("移出元素");
        }
               

        /// <summary>
        /// 暂停管道
        /// </summary>
        /// <param name="pipeline"></param>
        public void PausePipeline(BarragePipeline pipeline)
        {
            // Acts only on storyboards started controllable with this control, as CreatePipeline
            // does.
            pipeline.Story.Pause(this);
        }

        /// <summary>
        /// 继续管道
        /// </summary>
        /// <param name="pipeline"></param>
        public void ResumePipeline(BarragePipeline pipeline)
        {
            pipeline.Story.Resume(this);
        }


        /// <summary>
        /// 弹幕移除回调
        /// </summary>
        private  event Action removeCallBack =null;

        /// <summary>
        /// 添加移除弹幕回调
        /// </summary>
        public event Action OnRemoveBarrage
        {
            add
            {
                // The accessors forward to the private delegate that RemoveBarrage invokes.
                removeCallBack += value;
            }
            remove
            {
                removeCallBack -= value;
            }
        }

        /// <summary>
        /// 获取当前弹幕数量
        /// </summary>
        /// <returns></returns>
        public int GetCurrentBarrageCount()
        {
            // Sums per-lane counts, which rise in AddBarrage and fall in RemoveBarrage;
            // CreatePipeline replaces the lanes, so the count starts again from 0.
            return listBarragePipeline.Sum(p=>p.CurrentBarrageCount);
        }

    }
}
