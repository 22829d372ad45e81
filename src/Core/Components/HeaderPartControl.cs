/*
 * Draws a header bar in three horizontal bands: three stacked status lamps on the left, a bold
 * title in the middle and a right-aligned code string on the right. Each property setter stores
 * its value and calls Invalidate, so a change to any of them, or a resize, leads to a full repaint
 * through OnPaint. OnPaint fills the background, splits the width among the bands and passes each
 * band's rectangle to its own drawing method, which reads the current fields. Pixel sizes are
 * multiplied by the screen DPI over 96, and that DPI is read once per instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Core.Components
{
    [DesignerCategory("UserControl")]
    public class HeaderPartControl : UserControl
    {
        private string _title = "标题";
        [Category("Appearance"), Description("控件标题")]
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                Invalidate();
            }
        }
        private string _code = "过程码";
        [Category("Appearance"), Description("过程码")]
        public string Code
        {
            get => _code;
            set
            {
                _code = value;
                Invalidate();
            }
        }

        private bool _isRunning = false;
        [Category("State"), Description("是否处于运行状态")]
        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                _isRunning = value;
                Invalidate();
            }
        }

        private bool _isWarning = false;
        [Category("State"), Description("是否处于报警状态")]
        public bool IsWarning
        {
            get => _isWarning;
            set
            {
                _isWarning = value;
                Invalidate();
            }
        }

        private bool _isError = false;
        [Category("State"), Description("是否处于错误状态")]
        public bool IsError
        {
            get => _isError;
            set
            {
                _isError = value;
                Invalidate();
            }
        }


        // 状态常量颜色
        private readonly Color _runningColor = Color.FromArgb(46, 192, 2);
        private readonly Color _warningColor = Color.FromArgb(244, 181, 40);
        private readonly Color _errorColor = Color.FromArgb(201, 64, 57);
        /// <summary>
        /// Dimmed shades are used when the matching flag is false, so an idle lamp stays visible
        /// but dark instead of disappearing.
        /// </summary>
        private readonly Color _dimmedRunningColor = Color.FromArgb(30, 120, 1);
        private readonly Color _dimmedWarningColor = Color.FromArgb(150, 110, 25);
        private readonly Color _dimmedErrorColor = Color.FromArgb(120, 40, 35);

        // 其他属性
        private Color _backgroundColor = Color.FromArgb(36, 59, 118);
        /// <summary>
        /// The DefaultValue matches the field initializer, so the designer treats an unchanged
        /// colour as default and does not serialize it.
        /// </summary>
        [Category("Appearance"), Description("背景颜色"), DefaultValue(typeof(Color), "36, 59, 118")]
        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                Invalidate();
            }
        }

        private Color _foreColor = Color.White;
        /// <summary>
        /// The new keyword hides Control.ForeColor; drawing reads only _foreColor, not the base
        /// property.
        /// </summary>
        [Category("Appearance"), Description("字体颜色"), DefaultValue(typeof(Color), "White")]
        public new Color ForeColor
        {
            get => _foreColor;
            set
            {
                _foreColor = value;
                Invalidate();
            }
        }
        // Mono's WinForms has no Control.DeviceDpi; the screen's DPI, read once, stands in for it.
        private new readonly int DeviceDpi = ScreenDpi();
        /// <summary>
        /// Reads the horizontal DPI from a screen device context, giving a scale of 1.0 at 96 DPI
        /// and 1.5 at 144 DPI.
        /// </summary>
        private static int ScreenDpi() { using (var g = Graphics.FromHwnd(IntPtr.Zero)) return (int)g.DpiX; }

        /// <summary>
        /// The minimum size of 200 by 30 is scaled by DPI, so at 144 DPI it becomes 300 by 45. This
        /// also keeps the lamp layout from going negative, because three lamps need only 18 scaled
        /// pixels.
        /// </summary>
        public HeaderPartControl()
        {
            // 基础设置
            MinimumSize = new Size((int)(200 * (DeviceDpi / 96f)), (int)(30 * (DeviceDpi / 96f)));
            DoubleBuffered = true;
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new SizeF(96, 96);

            // 样式设置
            BackColor = _backgroundColor;
            // Inside the class this assigns the hiding property, so it writes _foreColor back to
            // itself and invalidates; the base Control.ForeColor is not touched.
            ForeColor = _foreColor;

            // 启用高质量渲染
            SetStyle(
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.UserPaint |
                ControlStyles.OptimizedDoubleBuffer,
                true);
        }

        /// <summary>
        /// Example with Width 400 and Height 40 at 96 DPI: status is min(40, 80) = 40, code is
        /// min(120, 200) = 120, and the title gets the remaining 240. At Width 1000 the code band
        /// hits its cap of 200. Because status takes at most 20% and code at most 30%, the title
        /// always gets at least half the width.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            g.InterpolationMode = InterpolationMode.HighQualityBilinear;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality; 

            // ===== 1. 绘制纯色背景 =====
            using (var backgroundBrush = new SolidBrush(_backgroundColor))
            {
                g.FillRectangle(backgroundBrush, 0, 0, Width, Height);
            }

            // ===== 2. 计算区域划分 =====
            float statusWidth = Math.Min(Height, Width * 0.20f);
            // 右侧区域占30%宽度，最大200（按DPI缩放）
            float codeWidth = Math.Min(Width * 0.30f, (int)(200 * (DeviceDpi / 96f)));
            float titleWidth = Width - statusWidth - codeWidth;

            var statusRect = new RectangleF(0, 0, statusWidth, Height);
            var titleRect = new RectangleF(statusWidth, 0, titleWidth, Height);
            var codeRect = new RectangleF(statusWidth + titleWidth, 0, codeWidth, Height);

            // ===== 3. 绘制状态区域 - 三个圆角长方形指示灯 =====
            DrawStatusArea(g, statusRect);

            // ===== 4. 绘制标题区域 =====
            DrawTitleArea(g, titleRect);

            // ===== 5. 绘制过程码区域 =====
            DrawCodeArea(g, codeRect);
        }

        /// <summary>
        /// Lamps are 14 by 6 scaled pixels, truncated to whole pixels. The height left after the
        /// three lamps is split into four equal gaps: above, between and below. With Height 40 the
        /// gaps are 5.5, so the lamps start at y 5.5, 17 and 28.5.
        /// </summary>
        private void DrawStatusArea(Graphics g, RectangleF area)
        {
            // 状态条尺寸
            float barWidth = (int)(14 * (DeviceDpi / 96f));    // 长方形宽度
            float barHeight = (int)(6 * (DeviceDpi / 96f));    // 长方形高度
            float cornerRadius = (int)(2 * (DeviceDpi / 96f)); // 圆角半径

            // 计算每个状态条的总垂直空间
            float availableHeight = area.Height - 3 * barHeight;
            float verticalSpacing = availableHeight / 4; // 总共4个间距

            // 水平居中位置
            float centerX = area.X + (area.Width - barWidth) / 2;

            // 状态条绘制函数
            Action<float, float, Color> drawSegment = (posX, posY, color) =>
            {
                using (var path = new GraphicsPath())
                {
                    // 创建圆角长方形
                    var barRect = new RectangleF(posX, posY, barWidth, barHeight);
                    float arcSize = cornerRadius * 2; // 直径

                    // 添加圆角矩形
                    path.AddArc(barRect.X, barRect.Y, arcSize, arcSize, 180, 90);
                    path.AddArc(barRect.Right - arcSize, barRect.Y, arcSize, arcSize, 270, 90);
                    path.AddArc(barRect.Right - arcSize, barRect.Bottom - arcSize, arcSize, arcSize, 0, 90);
                    path.AddArc(barRect.X, barRect.Bottom - arcSize, arcSize, arcSize, 90, 90);
                    path.CloseFigure();

                    using (var brush = new SolidBrush(color))
                    {
                        g.FillPath(brush, path);
                    }
                }
            };

            // 绘制第一个状态条（运行状态 - 绿色）
            var firstColor = _isRunning ? _runningColor : _dimmedRunningColor;
            drawSegment(centerX, area.Y + verticalSpacing, firstColor);

            // 绘制第二个状态条（报警状态 - 黄色）
            var secondColor = _isWarning ? _warningColor : _dimmedWarningColor;
            drawSegment(centerX, area.Y + verticalSpacing * 2 + barHeight, secondColor);

            // 绘制第三个状态条（错误状态 - 红色）
            var thirdColor = _isError ? _errorColor : _dimmedErrorColor;
            drawSegment(centerX, area.Y + verticalSpacing * 3 + barHeight * 2, thirdColor);
        }

        /// <summary>
        /// The title font size is in points, which GDI+ already converts using the graphics DPI, so
        /// unlike the code text it is not multiplied by the scale factor.
        /// </summary>
        private void DrawTitleArea(Graphics g, RectangleF area)
        {
            // 字体大小
            float titleSize = 10.0f;

            // 格式化
            var format = new StringFormat
            {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Center
            };

            // The StringFormat is created outside the using block but is disposed here together
            // with the font and brush. A title longer than its band wraps inside the rectangle and
            // is clipped to it.
            using (format)
            using (var font = FindFont("Misans", "Segoe UI", "Microsoft YaHei", titleSize, FontStyle.Bold))
            using (var brush = new SolidBrush(_foreColor))
            {
                g.DrawString(_title, font, brush, area, format);
            }
        }

        /// <summary>
        /// The code text is right-aligned with a 10-pixel scaled gap before the right edge. Its
        /// size is 12 multiplied by the DPI factor, so at 144 DPI it becomes 18.
        /// </summary>
        private void DrawCodeArea(Graphics g, RectangleF area)
        {
            // 字体大小
            float codeSize = 12f * (DeviceDpi / 96f);

            // 右侧留出10（按DPI缩放）间距
            var codeTextRect = new RectangleF(
                area.X,
                area.Y,
                area.Width - 10 * (DeviceDpi / 96f),
                area.Height
            );

            // 格式化
            var format = new StringFormat
            {
                Alignment = StringAlignment.Far,
                LineAlignment = StringAlignment.Center
            };

            using (format)
            using (var font = FindFont("Misans", "Segoe UI", "Microsoft YaHei", codeSize, FontStyle.Regular))
            using (var brush = new SolidBrush(_foreColor))
            {
                g.DrawString(_code, font, brush, codeTextRect, format);
            }
        }

        /// <summary>
        /// Each family is tried in turn, and the next one is used only when the Font constructor
        /// throws. The last attempt has no guard, so an exception from it reaches the drawing
        /// method. The caller owns the returned font and disposes it.
        /// </summary>
        private Font FindFont(string primaryFont, string fallbackFont1, string fallbackFont2,
                             float size, FontStyle style)
        {
            try
            {
                return new Font(primaryFont, size, style);
            }
            catch
            {
                try
                {
                    return new Font(fallbackFont1, size, style);
                }
                catch
                {
                    return new Font(fallbackFont2, size, style);
                }
            }
        }

        /// <summary>
        /// Every band's position depends on Width and Height, so the whole control is invalidated
        /// rather than repainting only newly exposed areas. The base call runs first so Resize
        /// handlers still fire.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }
    }
}
