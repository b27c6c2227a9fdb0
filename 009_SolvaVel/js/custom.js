// The chart module EChart (Component/EChart.razor.cs) imports as _content/SolvaVel/vis/custom.bundle.js.
// Bundled with Apache ECharts by `npm run build` (esbuild); the .csproj runs that before a build.
//
//   chart(element, option, data, dotnet, locale, colors, moneyUnit, animate) → null, or the reason it drew nothing
//   picture(element, background) → a PNG data URL of the chart, or null when there is none
//   dispose(element) → frees the chart
// A click on a point calls dotnet.Klikket(column, value): the clicked series' column name and the
// category value of the point, as text.

import * as echarts from 'echarts';
import { buildOption, echartsLocale } from './option.js';

const charts = new WeakMap();  // element → { instance, locale, observer, dotnet }

function instanceFor(element, locale) {
    let state = charts.get(element);
    const wanted = echartsLocale(locale);
    if (state && state.locale !== wanted) {
        dispose(element);
        state = undefined;
    }
    if (!state) {
        const instance = echarts.init(element, null, { renderer: 'canvas', locale: wanted });
        const observer = typeof ResizeObserver === 'function'
            ? new ResizeObserver(() => { if (!instance.isDisposed()) instance.resize(); })
            : null;
        observer?.observe(element);
        state = { instance, locale: wanted, observer, dotnet: null };
        instance.on('click', params => {
            if (params.componentType !== 'series' || !state.dotnet) {
                return;
            }
            state.dotnet.invokeMethodAsync('Klikket', String(params.seriesId ?? params.seriesName), String(params.name ?? ''))
                .catch(() => { /* the circuit may be gone */ });
        });
        charts.set(element, state);
    }
    return state;
}

export function chart(element, option, data, dotnet, locale, colors, moneyUnit, animate) {
    try {
        if (!element) {
            return 'Diagrammets element findes ikke.';
        }
        const built = buildOption(option, data, { locale, colors, moneyUnit, animate });
        const state = instanceFor(element, locale);
        state.dotnet = dotnet ?? null;
        state.instance.setOption(built, { notMerge: true });
        return null;
    } catch (e) {
        return e && e.message ? e.message : String(e);
    }
}

export function picture(element, background) {
    const state = element ? charts.get(element) : undefined;
    if (!state || state.instance.isDisposed()) {
        return null;
    }
    return state.instance.getDataURL({ type: 'png', pixelRatio: 2, backgroundColor: background || '#ffffff' });
}

export function dispose(element) {
    const state = element ? charts.get(element) : undefined;
    if (!state) {
        return;
    }
    state.observer?.disconnect();
    if (!state.instance.isDisposed()) {
        state.instance.dispose();
    }
    state.dotnet = null;
    charts.delete(element);
}
