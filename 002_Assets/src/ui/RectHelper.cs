/*
 * Keeps one rectangle computed relative to a parent rect and uses it as the base when creating
 * controls on a layer. Init sets the rect through UI.CalcRelativeRect. Each Create method checks
 * its required arguments and returns null, or does nothing, when one is missing. Otherwise it
 * fills a parameter object where needed and forwards to the layer's factory with this rect. Number
 * and money controls get their value only when the layer actually returned a control.
 */
using UnityEngine;

namespace ui
{

public class RectHelper
{
    public RectHelper()
    {
        
    }

    public Rect rect
    {
        get
        {
            return m_rect;
        }
    }

    /// <summary>
    /// Init must run before any Create call; until then m_rect is the default all-zero Rect.
    /// </summary>
    public void Init(InspectorRect r, Rect relative)
    {
        m_rect = UI.CalcRelativeRect(r, relative);
    }

    public void Init(InspectorPos pos, int width, int height, Rect relative)
    {
        m_rect = UI.CalcRelativeRect(new InspectorRect(pos, width, height), relative);
    }

    /// <summary>
    /// Keeps the width and height and only moves the rect to (0, 0).
    /// </summary>
    public void MoveToOrigin()
    {
        m_rect.x = 0;
        m_rect.y = 0;
    }
    
    public Image CreateImage(Image.InspectorParams2 param, Layer layer)
    {
        if (layer == null ||
            param == null)
        {
            return null;
        }
        return layer.CreateImage(param, m_rect);
    }
    
    public Image CreateImage(dr.ui.Style_Image style, InspectorPos pos, Layer layer)
    {
        if (!style ||
            pos == null ||
            layer == null)
        {
            return null;
        }
        // A new parameter object is built with only the image style and position set.
        Image.InspectorParams2 param = new Image.InspectorParams2();
        param._Image = style;
        param._Position = pos;
        return layer.CreateImage(param, m_rect);
    }
    
    public Image CreateImage(Texture texture, InspectorRect pos, Rect uv, Layer layer)
    {
        if (!texture ||
            pos == null ||
            layer == null)
        {
            return null;
        }
        return layer.CreateImage(texture, pos, uv, m_rect);
    }
    
    public TextButton CreateButton(TextButton.InspectorParams2 param, Event e, Layer layer)
    {
        if (layer == null ||
            param == null)
        {
            return null;
        }
        return layer.CreateButton(param, m_rect, e);
    }
    
    public StaticText CreateText(StaticText.InspectorParams p, Layer layer)
    {
        if (p == null ||
            layer == null)
        {
            return null;
        }
        return layer.CreateText(p, m_rect);
    }

    public StaticText CreateText(string text, StaticText.InspectorParams style, Layer layer)
    {
        if (style == null||
            layer == null)
        {
            return null;
        }

        // Only the position and font are copied from style into a new parameter object, so the
        // caller's style object is left unchanged.
        StaticText.InspectorParams param = new StaticText.InspectorParams();
        param._Text = text;
        param._Pos = style._Pos;
        param._Font = style._Font;
        return layer.CreateText(param, m_rect);
    }
    
    public StaticText CreateText(string text, InspectorPos pos,
        Layer layer)
    {
        // Uses the default font style.
        return CreateText(text, dr.ui.Fonts.FontStyle.Default, pos, layer);
    }
    
    public StaticText CreateText(string text, dr.ui.Fonts.FontStyle style, InspectorPos pos,
        Layer layer)
    {
        if (pos == null ||
            layer == null)
        {
            return null;
        }
        StaticText.InspectorParams param = new StaticText.InspectorParams();
        param._Text = text;
        param._Pos = pos;
        param._Font = style;
        return layer.CreateText(param, m_rect);
    }
    
    public Number CreateNumber(int value, Number.InspectorParams param, Layer layer)
    {
        if (param == null || layer == null)
        {
            return null;
        }
        Number r = layer.CreateNumber(param, m_rect);
        if (r != null)
        {
            r.Value = value;
        }
        return r;
    }
    
    public TimeControl CreateTimer(TimeControl.InspectorParams p, Layer layer)
    {
        if (p == null ||
            layer == null)
        {
            return null;
        }
        return layer.CreateTimer(p, m_rect);
    }

    public MoneyControl CreateMoney(int value, bool insufficient, MoneyControl.InspectorParams.Type type,
        dr.GlobalParams.MoneyStyles.Style style,
        InspectorPos pos, Layer layer)
    {
        if (pos == null || layer == null)
        {
            return null;
        }
        // Builds the parameters, then defers to the value overload, which creates the control and
        // sets its value.
        MoneyControl.InspectorParams param = new MoneyControl.InspectorParams();
        param._Pos = pos;
        param._Type = type;
        param._Insufficient = insufficient;
        param._Style = style;
        return CreateMoney(value, param, layer);
    }
    
    public MoneyControl CreateMoney(dr.Money money, bool insufficient, dr.GlobalParams.MoneyStyles.Style style, InspectorPos pos, Layer layer)
    {
        if (pos == null || layer == null)
        {
            return null;
        }
        MoneyControl.InspectorParams param = new MoneyControl.InspectorParams();
        param._Pos = pos;
        param._Insufficient = insufficient;
        param._Style = style;
        
        int value;
        // Coins take precedence. With coins 5 and cash 100 the control shows 5 coins; cash is
        // shown only when coins is zero or negative, even if cash is also 0.
        if (money.coins > 0)
        {
            param._Type = MoneyControl.InspectorParams.Type.Coins;
            value = money.coins;
        }
        else
        {
            param._Type = MoneyControl.InspectorParams.Type.Cash;
            value = money.cash;
        }
        return CreateMoney(value, param, layer);
    }

    public MoneyControl CreateMoney(int value, MoneyControl.InspectorParams param, Layer layer)
    {
        if (param == null || layer == null)
        {
            return null;
        }
        // The value is set after creation, and only when the layer returned a control.
        MoneyControl m = layer.CreateMoney(param, m_rect);
        if (m != null)
        {
            m.Value = value;
        }
        return m;
    }

    public void CreateImageGroup(UI_ImageGroup group, Layer layer)
    {
        if (!group || layer == null)
        {
            return;
        }
        // Each entry goes to the two-argument CreateImage, which skips null entries by returning
        // null.
        foreach (var img in group._Images)
        {
            CreateImage(img, layer);
        }
    }

    public void CreateImageGroups(UI_ImageGroup[] groups, Layer layer)
    {
        if (groups == null || layer == null)
        {
            return;
        }

        // Null entries are skipped by the null check in CreateImageGroup.
        foreach (var g in groups)
        {
            CreateImageGroup(g, layer);
        }
    }

    public void CreateTexts(StaticText.InspectorParams[] texts, Layer layer)
    {
        if (texts == null || layer == null)
        {
            return;
        }

        // Null entries are skipped because CreateText returns null for them.
        foreach (var t in texts)
        {
            CreateText(t, layer);
        }
    }

    private Rect m_rect;
}
}
