/*
 * Shows a BarrageView in a window and, once the window loads, sends each word from the command
 * line (or four default words) across it as a TextBlock barrage. A background task picks the
 * pipelines, and the UI thread adds the barrages. The set of pipelines used is shared with the
 * mouse handlers: pressing pauses them and releasing resumes them. Each removal prints the current
 * barrage count.
 */
using Melvorio.WPF.UIControls.Component.Barrage;
using Melvorio.WPF.UIControls.Component.Barrage.Entity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Melvorio.WPF.UIControls.BarrageDemo
{
    /// <summary>
    /// 弹幕示例
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 启动窗口并发送命令行中的弹幕
        /// </summary>
        /// <param name="args">弹幕文字</param>
        [STAThread]
        public static void Main(string[] args)
        {
            // With no arguments, the four default words are sent instead.
            string[] words = args.Length > 0 ? args : new string[] { "Hello", "弹幕", "Barrage", "WPF" };
            BarrageView barrageView = new BarrageView { Width = 800, Height = 300 };
            Window window = new Window { Title = "BarrageDemo", Content = barrageView, SizeToContent = SizeToContent.WidthAndHeight };
            HashSet<BarragePipeline> usedPipelines = new HashSet<BarragePipeline>();

            barrageView.OnRemoveBarrage += () => Console.WriteLine(barrageView.GetCurrentBarrageCount());
            window.Loaded += (sender, e) =>
            {
                barrageView.CreatePipeline();
                // GetAppropriatePipeline sleeps while no lane is free, so it must not run on the UI thread.
                Task.Run(() =>
                {
                    foreach (var word in words)
                    {
                        // Invoke is synchronous, so each word is added before the next pipeline is
                        // requested.
                        BarragePipeline pipeline = barrageView.GetAppropriatePipeline();
                        barrageView.Dispatcher.Invoke(() =>
                        {
                            barrageView.AddBarrage(pipeline, new TextBlock { Text = word });
                            // The set is only touched on the UI thread, where the mouse handlers
                            // also read it.
                            usedPipelines.Add(pipeline);
                        });
                    }
                });
            };
            window.MouseDown += (sender, e) =>
            {
                // The set holds each pipeline once, even if it carried several words.
                foreach (var pipeline in usedPipelines)
                {
                    barrageView.PausePipeline(pipeline);
                }
            };
            window.MouseUp += (sender, e) =>
            {
                foreach (var pipeline in usedPipelines)
                {
                    barrageView.ResumePipeline(pipeline);
                }
            };
            // Run blocks until the window closes.
            new Application().Run(window);
        }
    }
}
