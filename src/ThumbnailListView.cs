/*
 * A ListView that draws each item itself. Selected items first get a button-like highlight, and
 * then each item's thumbnail is centred in its bounds. Thumbnails are built on first draw from the
 * path stored under the item's index in ImageFiles, and kept in _images until Dispose. A file that
 * fails to load gets a grey placeholder with rotated "Missing Image" text. ImageFiles must hold an
 * entry for each item index, and LargeImageList must be set, because its ImageSize gives the
 * thumbnail size. Mouse down and up toggle a flag and repaint, which switches the selected item
 * between its pressed and normal looks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BackgroundSwitcher
  {
  public class ThumbnailListView : ListView
    {
    public ThumbnailListView()
      {
      this.DoubleBuffered = true;
      }

		/// <summary>
		/// Keys are item indices. Replacing the dictionary does not clear _images, so items already
		/// drawn keep their cached thumbnails.
		/// </summary>
		public Dictionary<int, string> ImageFiles
      {
			set { _files = value; }
      }
		
    /// <summary>
    /// Every cached thumbnail, placeholders included, is owned by this control and is disposed
    /// here.
    /// </summary>
    protected override void Dispose(bool disposing)
      {
      foreach (int i in _images.Keys)
        {
        _images[i].Dispose();
        }

      base.Dispose(disposing);
      }

    /// <summary>
    /// This hides the base property. The setter ignores the value and always sets true, so owner
    /// drawing cannot be turned off through this type.
    /// </summary>
    public new bool OwnerDraw
      {
      get { return base.OwnerDraw; }
      set { base.OwnerDraw = true; }
      }

    /// <summary>
    /// The whole control is invalidated so the selected item repaints in its pressed state.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
      {
      _mouse_down = true;
      this.Invalidate();
      }

    protected override void OnMouseUp(MouseEventArgs e)
      {
      _mouse_down = false;
      this.Invalidate();
      }

    protected override void OnDrawItem(DrawListViewItemEventArgs e)
      {
      // The highlight is inset by 2 pixels on each side. For example, bounds of 130x150 at (10,10)
      // become 126x146 at (12,12).
      Rectangle rect = Rectangle.Inflate(e.Bounds, -2, -2);

      if (IsSelected(e))
        {
        // With visual styles, a themed button is drawn: Pressed while the mouse is down, otherwise
        // Hot on Vista or above and Normal below it.
        if (Application.RenderWithVisualStyles)
          {
          if (_mouse_down)
            {
            ButtonRenderer.DrawButton(e.Graphics, rect, System.Windows.Forms.VisualStyles.PushButtonState.Pressed);
            }
          else
            {
            ButtonRenderer.DrawButton(e.Graphics, rect, Globals.WinVistaOrAbove ? System.Windows.Forms.VisualStyles.PushButtonState.Hot : System.Windows.Forms.VisualStyles.PushButtonState.Normal);
            }
          }
        else
          {
          using (SolidBrush brush = new SolidBrush(_mouse_down ? _color_table.ButtonPressedHighlight : _color_table.ButtonSelectedHighlight))
            {
            using (Pen pen = new Pen(_mouse_down ? _color_table.ButtonPressedHighlightBorder : _color_table.ButtonSelectedHighlightBorder))
              {
              e.Graphics.FillRectangle(brush, rect);
              // DrawRectangle covers width+1 by height+1 pixels, so subtracting 1 keeps the border
              // inside the filled rect.
              e.Graphics.DrawRectangle(pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
              }
            }
          }
        }

      int index = e.Item.Index;

      if (!_images.ContainsKey(index))
        {
        // This lookup sits outside the try, so a missing key is not turned into a placeholder.
        string filename = _files[e.Item.Index];

        Image image;

        try
          {
          image = ImageUtilities.GenerateThumbnailFromImageFileForListView(filename, this.LargeImageList.ImageSize.Width, this.LargeImageList.ImageSize.Height);
          }
        catch
          {
          // The placeholder is the full image width and 80% of the height. For example, 120x120
          // gives 120x96.
          using (Image missing_image = new Bitmap(LargeImageList.ImageSize.Width, Convert.ToInt32(Math.Round((double)LargeImageList.ImageSize.Height * 0.8))))
            {
            using (Graphics missing_image_gfx = Graphics.FromImage(missing_image))
              {
              ImageUtilities.SetDrawingQuality(missing_image_gfx);
              missing_image_gfx.FillRectangle(Brushes.LightGray, 0, 0, missing_image.Width, missing_image.Height);
              }

            // The placeholder goes through the same thumbnail routine as real files, so it is
            // sized the same way.
            image = ImageUtilities.GenerateThumbnailFromImageFileForListView(missing_image, this.LargeImageList.ImageSize.Width, this.LargeImageList.ImageSize.Height);

            using (Graphics graphics = Graphics.FromImage(image))
              {
              ImageUtilities.SetDrawingQuality(graphics);

              using (StringFormat sf = new StringFormat())
                {
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;

                string text = "Missing Image";

                int font_size = 30;

                // The font size is searched only once. It starts at 30 and drops by 1 until the
                // text is narrower than the image width minus 20, which means under 100 pixels for
                // a 120-wide image. The result is reused for every later placeholder.
                if (!_missing_font_size.HasValue)
                  {
                  while (true)
                    {
                    using (Font font = ImageUtilities.GenericFontForImage(font_size, FontStyle.Regular))
                      {
                      if (graphics.MeasureString(text, font).Width < (image.Width - 20))
                        {
                        _missing_font_size = font_size;
                        break;
                        }
                      else
                        {
                        font_size--;
                        }
                      }
                    }
                  }

                font_size = _missing_font_size.Value;

                using (Font font = ImageUtilities.GenericFontForImage(font_size, FontStyle.Regular))
                  {
                  using (Matrix matrix = new Matrix())
                    {
                    Point centre = new Point(image.Width / 2, image.Height / 2);
                    // The text is rotated 5 degrees anticlockwise about the image centre. The
                    // offset point is then given in unrotated coordinates, and the transform
                    // rotates it too.
                    matrix.RotateAt(-5.0F, centre);
                    graphics.Transform = matrix;
                    centre.Offset(-2, -5);

                    ImageUtilities.WriteAllWeatherText(graphics, text, font, centre, sf);
                    }
                  }
                }
              }
            }
          }

        // Caching means each item's image is generated once, not on every repaint.
        _images.Add(index, image);
        }

      Image thumbnail = _images[index];

      // The thumbnail is drawn at its own size and centred. For example, bounds 130 wide and a
      // thumbnail 120 wide give an x offset of 5.
      e.Graphics.DrawImageUnscaled(thumbnail, e.Bounds.X + ((e.Bounds.Width - thumbnail.Width) / 2), e.Bounds.Y + ((e.Bounds.Height - thumbnail.Height) / 2), thumbnail.Width, thumbnail.Height);
      }

    private bool IsSelected(System.Windows.Forms.DrawListViewItemEventArgs e)
      {
      // This is a linear scan of the selected indices for each drawn item.
      foreach (int selected_index in this.SelectedIndices)
        {
        if (selected_index == e.ItemIndex)
          return true;
        }

      return false;
      }

    private Dictionary<int, string> _files;
    private int? _missing_font_size;

    private Dictionary<int, Image> _images = new Dictionary<int, Image>();
    private ProfessionalColorTable _color_table = new ProfessionalColorTable();

    /// <summary>
    /// One flag serves the whole control, so a press anywhere draws every selected item as pressed.
    /// </summary>
    private bool _mouse_down;
    }
  }
