/*
 * Keeps a stack of sub-pages layered inside one absolute layout, with the last list entry as the
 * visible current page. Presenting pushes a page, starts it off-screen or transparent and animates
 * it in. Dismissing animates the top page out, reveals the one below and pops the top. One black
 * BoxView is placed between the top page and the rest and faded to dim what lies beneath during
 * slides. Stacking is driven by ZIndex, set one or two above the current maximum, and both
 * animated methods first await SubPageSynchronizer.WaitForTransition and hold a
 * SubPageSynchronizer until they return.
 */
using System;
using Flow.Maui.SubPages;
using Flow.Maui.Utils;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Point = Microsoft.Maui.Graphics.Point;

namespace Flow.Maui.Views;

public class SubPageContainer : AbsoluteLayout
{
    public delegate void CurrentSubPageChangedEventHandler(BaseSubPage subPage);

    /// <summary>
    /// Raised before a transition starts, with the page about to become current and the animation
    /// length in milliseconds (0 for no animation).
    /// </summary>
    public delegate void CurrentSubPageWillChangeEventHandler(BaseSubPage subPage, uint transitionDuration);

    /// <summary>
    /// Animation lengths in milliseconds, also reported to CurrentSubPageWillChange through
    /// GetTransitionDuration.
    /// </summary>
    public const int SubViewSlideHorizontalTime = 350;

    public const int SubViewFadeTime = 700;

    public const int SubViewSlideVerticalTime = 350;

    /// <summary>
    /// Opacity the dimming shadow reaches when fully shown over the pages below.
    /// </summary>
    private const double SubViewShadowOpacity = 0.25;

    private Thickness safeAreaInsetsiOS = new();

    private const int DefaultToastDuration = 3000;

    private const int ToastSlideTime = 300;

    private static readonly Point ToastMargin = new Point(20, 30);

    private readonly BoxView slideShadow;

    public Thickness SafeAreaInsetsiOS
    {
        get
        {
            return safeAreaInsetsiOS;
        }
        set
        {
            // Only the current top page is told to update; pages lower in the stack are not
            // notified here.
            safeAreaInsetsiOS = value;
            CurrentSubPage?.UpdateSafeAreaiOS();
        }
    }

    public event CurrentSubPageChangedEventHandler CurrentSubPageChanged;

    public event CurrentSubPageWillChangeEventHandler CurrentSubPageWillChange;

    /// <summary>
    /// The top of the stack is the last list entry; null when the stack is empty.
    /// </summary>
    public BaseSubPage CurrentSubPage => subPages.Count <= 0 ? null : subPages[subPages.Count - 1];

    private readonly List<BaseSubPage> subPages = new List<BaseSubPage>(10);

    public SubPageContainer()
    {
        // Created hidden and added before any page, so it exists as a child for the container's
        // whole life and is only moved in ZIndex.
        slideShadow = new BoxView
        {
            BackgroundColor = Colors.Black,
            IsVisible = false
        };
        base.Children.Add(slideShadow);
        // With SizeProportional, the width and height of 1.0 mean the full container size while x
        // and y stay absolute at 0.
        SetLayoutBounds((BindableObject)slideShadow, new Rect(0.0, 0.0, 1.0, 1.0));
        SetLayoutFlags((BindableObject)slideShadow, AbsoluteLayoutFlags.SizeProportional);
    }

    public void RaiseChild(View view)
    {
        // Example: if the children have ZIndex 0, 3 and 5, the view gets 6 and draws above all of
        // them.
        view.ZIndex = GetMaxZIndex() + 1;
    }

    public int GetMaxZIndex()
    {
        // The slide shadow counts as a child, so this is only 0 if there are no children at all.
        if (base.Children.Count > 0)
        {
            return base.Children.Max((IView view) => view.ZIndex);
        }
        return 0;
    }

    public async Task DismissCurrentSubPage(SubPageTransition transition = SubPageTransition.SlideHorizontal)
    {
        await SubPageSynchronizer.WaitForTransition();
        using SubPageSynchronizer synchronizer = new SubPageSynchronizer();
        if (!(CurrentSubPage == null))
        {
            BaseSubPage currentSubPage = CurrentSubPage;
            // The page just below the top; with one page or none there is nothing to reveal, so
            // the last remaining page is never dismissed by this method.
            BaseSubPage nextSubPage = ((subPages.Count <= 1) ? null : subPages[subPages.Count - 2]);
            if (nextSubPage == null)
            {
                return;
            }
            currentSubPage.OnDisappearing();

            // Raising next and then current keeps the outgoing page above the incoming one while
            // it animates away.
            RaiseChild(nextSubPage);
            RaiseChild(currentSubPage);
            // Pages added through AddSubPageBehindCurrent are hidden, so the page below must be
            // made visible before it can be revealed.
            nextSubPage.IsVisible = true;
            CurrentSubPageWillChange?.Invoke(nextSubPage, GetTransitionDuration(transition));

            switch (transition)
            {
                case SubPageTransition.Fade:
                    await currentSubPage.FadeTo(0.0, SubViewFadeTime, Easing.CubicInOut);
                    await Task.Delay(10);
                    break;
                case SubPageTransition.SlideVertical:
                    if (currentSubPage.DimBackground)
                    {
                        // The shadow is raised first and the page after it, so the shadow ends up
                        // between the outgoing page and the page below.
                        RaiseChild(slideShadow);
                        slideShadow.Opacity = SubViewShadowOpacity;
                        slideShadow.IsVisible = true;
                    }

                    RaiseChild(currentSubPage);
                    await Task.WhenAll(
                        currentSubPage.TranslateTo(0.0, currentSubPage.Height, SubViewSlideVerticalTime, Easing.CubicInOut),
                        currentSubPage.FadeTo(0.0, SubViewSlideVerticalTime, Easing.CubicInOut),
                        slideShadow.FadeTo(0.0, SubViewSlideVerticalTime, Easing.Linear)
                    );
                    slideShadow.IsVisible = false;
                    break;

                case SubPageTransition.SlideHorizontal:
                    {
                        int maxZIndex = GetMaxZIndex();
                        // Shadow at max + 1 and outgoing page at max + 2 keep the shadow just
                        // under the sliding page.
                        slideShadow.ZIndex = maxZIndex + 1;
                        currentSubPage.ZIndex = maxZIndex + 2;
                        slideShadow.Opacity = SubViewShadowOpacity;
                        slideShadow.IsVisible = true;
                        // The shadow fade is not awaited; it runs alongside the 350 ms slide,
                        // which is awaited instead.
                        _ = slideShadow.FadeTo(0.0, SubViewSlideHorizontalTime, Easing.CubicInOut);
                        // Slides right by the container width, moving the page fully off the right
                        // edge.
                        await currentSubPage.TranslateTo(Width, 0.0, SubViewSlideHorizontalTime, Easing.CubicInOut);
                        await Task.Delay(50);
                        slideShadow.IsVisible = false;
                        break;
                    }
            }

            // The former page below becomes the new top once popped, so it is the one notified
            // here.
            RemoveSubPage(currentSubPage);
            CurrentSubPage?.OnAppeared();
            if (CurrentSubPage != null)
            {
                CurrentSubPageChanged?.Invoke(CurrentSubPage);
            }
        }
    }

    public async Task DismissAllSubPages(SubPageTransition transition = SubPageTransition.SlideHorizontal)
    {
        if (CurrentSubPage != null)
        {
            // Pages below the top are removed at once, without animation or lifecycle callbacks
            // beyond OnRemoved, before the top page is handed to DismissCurrentSubPage.
            subPages.Where((BaseSubPage subPage) => subPage != CurrentSubPage).ToList().ForEach(RemoveSubPage);
            await DismissCurrentSubPage(transition);
        }
    }
    
    public void RemoveAllButTopSubpage()
    {
        if (CurrentSubPage != null)
        {
            subPages.Where(subPage => subPage != CurrentSubPage).ToList().ForEach(RemoveSubPage);
        }
    }

    public async Task DismissPageTypes(IList<Type> subPageTypes, SubPageTransition transition = SubPageTransition.SlideHorizontal)
    {
        if (CurrentSubPage != null)
        {
            BaseSubPage currentSubPage = CurrentSubPage;
            // Matching is on the exact runtime type, so subclasses of a listed type do not match;
            // the top page is left for the animated dismissal below.
            subPages.FindAll((BaseSubPage subPage) => subPage != currentSubPage && subPageTypes.Contains(subPage.GetType())).ForEach(RemoveSubPage);
            if (subPageTypes.Contains(currentSubPage.GetType()))
            {
                await DismissCurrentSubPage(transition);
            }
        }
    }

    public void DismissTreatmentSessionPages(string sessionId)
    {
        // Does nothing unless sessionId passes HasValue; matching pages are removed instantly,
        // without animation.
        if (StringExtensions.HasValue(sessionId))
        {
            var list = subPages.FindAll((BaseSubPage subPage) => subPage.IsTreatmentSessionPage(sessionId));
            list.ForEach(RemoveSubPage);
        }
    }

    public void RemoveSubPage(BaseSubPage subPage)
    {
        // Null is ignored; otherwise the page leaves both the visual children and the stack, is
        // marked not displayed and is detached from this container.
        if (subPage != null)
        {
            base.Children.Remove(subPage);
            subPage.Displayed = false;
            subPages.Remove(subPage);
            subPage.OnRemoved();
            subPage.ParentContainer = null;
        }
    }

    public async Task PresentSubPage(BaseSubPage subPage, SubPageTransition transition = SubPageTransition.SlideHorizontal)
    {
        await SubPageSynchronizer.WaitForTransition();
        using SubPageSynchronizer synchronizer = new SubPageSynchronizer();
        // Lifecycle order: old top OnDisappearing, new page OnAppearing, animation, then
        // Displayed, OnAppeared and CurrentSubPageChanged.
        CurrentSubPage?.OnDisappearing();
        BaseSubPage currentSubPage = CurrentSubPage;
        // Start offset for the incoming page: horizontal starts one container width to the right,
        // vertical one container height below, others start in place.
        Rect translateTo = transition switch
        {
            SubPageTransition.SlideHorizontal => new Rect(Width, 0.0, 1.0, 1.0),
            SubPageTransition.SlideVertical => new Rect(0.0, Height, 1.0, 1.0),
            _ => new Rect(0.0, 0.0, 1.0, 1.0),
        };
        subPage.ParentContainer = this;
        slideShadow.Color = Colors.Black;
        Children.Add(subPage);
        SetLayoutBounds((BindableObject)subPage, new Rect(0.0, 0.0, 1.0, 1.0));
        SetLayoutFlags((BindableObject)subPage, AbsoluteLayoutFlags.SizeProportional);
        subPage.TranslationX = translateTo.X;
        subPage.TranslationY = translateTo.Y;
        // Pushed before the animation, so CurrentSubPage already returns the new page while it is
        // still animating in.
        subPages.Add(subPage);
        CurrentSubPageWillChange?.Invoke(subPage, GetTransitionDuration(transition));
        subPage.OnAppearing();
        switch (transition)
        {
            case SubPageTransition.Fade:
                {
                    subPage.Opacity = 0.0;
                    int maxZIndex = GetMaxZIndex();
                    subPage.ZIndex = maxZIndex + 1;
                    await subPage.FadeTo(1.0, SubViewFadeTime, Easing.CubicInOut);
                    await Task.Delay(10);
                    break;
                }
            case SubPageTransition.SlideVertical:
                subPage.Opacity = 0.0;
                slideShadow.IsVisible = true;
                slideShadow.Opacity = 0.0;
                {
                    int maxZIndex = GetMaxZIndex();
                    slideShadow.ZIndex = maxZIndex + 1;
                    subPage.ZIndex = maxZIndex + 2;
                    // Animates TranslationY back to 0 and TranslationX to the page's layout X,
                    // undoing the start offset of Height.
                    Rect translateFrom = new Rect(subPage.X, 0.0, subPage.Width, subPage.Height);

                    await Task.WhenAll(
                        subPage.TranslateTo(translateFrom.X, translateFrom.Y, SubViewSlideVerticalTime, Easing.CubicInOut),
                        subPage.FadeTo(1.0, SubViewSlideVerticalTime, Easing.CubicInOut),
                        slideShadow.FadeTo(SubViewShadowOpacity, SubViewSlideVerticalTime, Easing.Linear)
                    );

                    SetLayoutBounds((BindableObject)subPage, new Rect(0.0, 0.0, 1.0, 1.0));
                    // The shadow stays visible under pages that dim their background and is hidden
                    // for the rest.
                    if (!subPage.DimBackground)
                    {
                        slideShadow.IsVisible = false;
                    }
                }
                break;

            case SubPageTransition.SlideHorizontal:
                {
                    slideShadow.Opacity = 0.0;
                    slideShadow.IsVisible = true;
                    int maxZIndex = GetMaxZIndex();
                    slideShadow.ZIndex = maxZIndex + 1;
                    subPage.ZIndex = maxZIndex + 2;

                    await Task.WhenAll(
                        subPage.TranslateTo(0.0, 0.0, SubViewSlideHorizontalTime, Easing.CubicInOut),
                        slideShadow.FadeTo(SubViewShadowOpacity, SubViewSlideHorizontalTime, Easing.CubicInOut)
                    );

                    SetLayoutBounds((BindableObject)subPage, new Rect(0.0, 0.0, 1.0, 1.0));
                    if (!subPage.DimBackground)
                    {
                        slideShadow.IsVisible = false;
                    }
                    break;
                }

            case SubPageTransition.None:
            default:
                {
                    int maxZIndex = GetMaxZIndex();
                    subPage.ZIndex = maxZIndex + 1;
                    break;
                }
        }

        subPage.Displayed = true;
        subPage.OnAppeared();
        CurrentSubPageChanged?.Invoke(subPage);
    }

    /// <summary>
    /// Example: SlideHorizontal gives 350, Fade 700, None or any other value 0.
    /// </summary>
    private uint GetTransitionDuration(SubPageTransition transition)
    {
        return transition switch
        {
            SubPageTransition.Fade => SubViewFadeTime,
            SubPageTransition.SlideHorizontal => SubViewSlideHorizontalTime,
            SubPageTransition.SlideVertical => SubViewSlideVerticalTime,
            _ => 0,
        };
    }

    /// <summary>
    /// Needs at least one page already in the stack: with none, Count - 1 is -1 and List.Insert
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public void AddSubPageBehindCurrent(BaseSubPage subPage)
    {
        subPage.ParentContainer = this;
        // Kept hidden until DismissCurrentSubPage makes it visible while revealing it.
        subPage.IsVisible = false;
        base.Children.Insert(base.Children.Count - 1, subPage);
        SetLayoutBounds((BindableObject)subPage, new Rect(0.0, 0.0, 1.0, 1.0));
        SetLayoutFlags((BindableObject)subPage, AbsoluteLayoutFlags.SizeProportional);
        subPages.Insert(subPages.Count - 1, subPage);
        subPage.OnAppearing();
        subPage.Displayed = true;
    }

    public async Task OnBackButton(bool nativeButton)
    {
        if (CurrentSubPage != null)
        {
            // The top page is always asked first, so it can handle or veto back navigation.
            bool goBack = CurrentSubPage.OnBackButton(nativeButton);
            bool isFullyShown = CurrentSubPage.Displayed;
            // Dismisses only if the page allows it, has finished presenting (Displayed is set
            // after its animation) and is not the last page.
            if (goBack && isFullyShown && subPages.Count > 1)
            {
                await DismissCurrentSubPage();
            }
        }
    }

    public void CleanUpSubViews()
    {
        if (CurrentSubPage != null)
        {
            // Only the top page gets OnDisappearing; every page then gets OnRemoved and is
            // detached before the stack is emptied.
            CurrentSubPage.OnDisappearing();
            foreach (BaseSubPage subPage in subPages)
            {
                subPage.ParentContainer = null;
                subPage.OnRemoved();
                subPage.Displayed = false;
            }

            subPages.Clear();
        }
    }
}
