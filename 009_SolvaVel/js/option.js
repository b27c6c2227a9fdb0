// Turns a view's chart option (the string LcViews.Options builds) and the table EChart passes into an
// Apache ECharts option. Pure: no DOM, no ECharts import, so it can be run and tested under Node.
//
// The option string is an ECharts option template plus one member "lcc":
//   { chart, category, tableOnly[], series ("bar" | "line"), stack (name or null), horizontal }
// The data is { columns: [{ name, label, kind ("Text" | "Number" | "Year"), unit, family }], rows: [[...], ...] }.
// The category column's values go on the category axis; every other Number column that tableOnly does not
// name (by its whole name, or the part after "__" of a pivoted "value__measure" name, case ignored) is one
// series, labelled by the column's label, in column order; a row whose category value tableOnly names (a total
// such as "Sum") is left out as well. The rest of the template is kept as it stands.

/** Reads the option template; throws an Error whose message is for the person looking at the chart. */
export function parseOption(optionText) {
    let option;
    try {
        option = typeof optionText === 'string' ? JSON.parse(optionText) : optionText;
    } catch (e) {
        throw new Error(`Graf-opsætningen kan ikke læses: ${e.message}`);
    }
    if (option === null || typeof option !== 'object' || Array.isArray(option)) {
        throw new Error('Graf-opsætningen skal være et JSON-objekt.');
    }
    if (option.lcc === null || typeof option.lcc !== 'object') {
        throw new Error('Graf-opsætningen mangler "lcc", der siger hvordan tabellen bliver til serier.');
    }
    return option;
}

/** True when tableOnly names the column, by its whole name or by the part after "__". */
export function isTableOnly(name, tableOnly) {
    if (!Array.isArray(tableOnly) || tableOnly.length === 0) {
        return false;
    }
    const lower = String(name).toLowerCase();
    const cut = lower.indexOf('__');
    const tail = cut < 0 ? null : lower.slice(cut + 2);
    return tableOnly.some(t => {
        const entry = String(t).toLowerCase();
        return entry === lower || entry === tail;
    });
}

/** The unit a number column's values are shown in: its own, else the money unit for money columns. */
export function unitOf(column, moneyUnit) {
    if (column.unit) {
        return column.unit;
    }
    return column.family === 'Money' && moneyUnit ? moneyUnit : '';
}

/** A number formatter for the locale (a .NET culture name such as "da-DK"; "" or an unknown one falls back). */
export function numberFormatter(locale, options) {
    try {
        return new Intl.NumberFormat(locale || undefined, options);
    } catch {
        return new Intl.NumberFormat(undefined, options);
    }
}

/** A value as the tooltip shows it: grouped in the locale's way, whole numbers from 100 up, then the unit. */
export function formatValue(value, locale, unit) {
    if (value === null || value === undefined || value === '' || Number.isNaN(Number(value))) {
        return '–';
    }
    const number = Number(value);
    const digits = Math.abs(number) >= 100 ? 0 : 2;
    const text = numberFormatter(locale, { maximumFractionDigits: digits }).format(number);
    return unit ? `${text} ${unit}` : text;
}

function categoryText(value) {
    return value === null || value === undefined ? '' : String(value);
}

function numberOrNull(value) {
    if (value === null || value === undefined || value === '') {
        return null;
    }
    const number = Number(value);
    return Number.isFinite(number) ? number : null;
}

function colorFor(colors, name) {
    if (!colors) {
        return undefined;
    }
    if (colors[name]) {
        return colors[name];
    }
    const key = Object.keys(colors).find(k => k.toLowerCase() === String(name).toLowerCase());
    return key ? colors[key] : undefined;
}

/**
 * The ECharts option for one chart.
 * @param optionText the view's option string (or the object already parsed)
 * @param data { columns, rows } as EChart passes it
 * @param settings { locale, colors (column name → CSS colour), moneyUnit, animate }
 * @returns the option; throws an Error with a message for the person when the two do not fit together.
 */
export function buildOption(optionText, data, settings = {}) {
    const { locale, colors, moneyUnit, animate = true } = settings;
    const template = parseOption(optionText);
    const { lcc, ...option } = template;
    const columns = (data && data.columns) || [];

    const categoryIndex = columns.findIndex(c =>
        String(c.name).toLowerCase() === String(lcc.category ?? '').toLowerCase());
    if (categoryIndex < 0) {
        throw new Error(`Grafens kategori-kolonne "${lcc.category}" findes ikke i tabellen.`);
    }
    const rows = ((data && data.rows) || []).filter(row => !isTableOnly(categoryText(row[categoryIndex]), lcc.tableOnly));

    const charted = columns
        .map((column, index) => ({ column, index }))
        .filter(({ column, index }) => index !== categoryIndex
            && column.kind === 'Number'
            && !isTableOnly(column.name, lcc.tableOnly));
    if (charted.length === 0) {
        throw new Error('Tabellen har ingen talkolonner at tegne.');
    }

    const seriesType = lcc.series === 'line' ? 'line' : 'bar';
    const categories = rows.map(row => categoryText(row[categoryIndex]));
    const units = [...new Set(charted.map(({ column }) => unitOf(column, moneyUnit)))];
    const axisUnit = units.length === 1 ? units[0] : '';

    const series = charted.map(({ column, index }) => {
        const unit = unitOf(column, moneyUnit);
        const s = {
            type: seriesType,
            name: column.label || column.name,
            id: column.name,
            data: rows.map(row => numberOrNull(row[index])),
            tooltip: { valueFormatter: value => formatValue(value, locale, unit) },
            emphasis: { focus: 'series' },
        };
        if (lcc.stack) {
            s.stack = lcc.stack;
        }
        const color = colorFor(colors, column.name);
        if (color) {
            s.itemStyle = { color };
            if (seriesType === 'line') {
                s.lineStyle = { color };
            }
        }
        return s;
    });

    const compact = numberFormatter(locale, { notation: 'compact', maximumFractionDigits: 1 });
    const categoryAxis = {
        ...(lcc.horizontal ? template.yAxis : template.xAxis),
        type: 'category',
        data: categories,
    };
    if (lcc.horizontal && categoryAxis.inverse === undefined) {
        categoryAxis.inverse = true;  // first row at the top, as in the table
    }
    const valueAxis = {
        type: 'value',
        ...(lcc.horizontal ? template.xAxis : template.yAxis),
    };
    if (valueAxis.name === undefined && axisUnit) {
        valueAxis.name = axisUnit;
    }
    valueAxis.axisLabel = { formatter: value => compact.format(value), ...(valueAxis.axisLabel || {}) };

    option.xAxis = lcc.horizontal ? valueAxis : categoryAxis;
    option.yAxis = lcc.horizontal ? categoryAxis : valueAxis;
    option.series = series;
    option.animation = Boolean(animate);
    return option;
}

/** The ECharts built-in locale nearest to a .NET culture name (ECharts ships only EN and ZH in its full build). */
export function echartsLocale(locale) {
    return /^zh\b/i.test(locale || '') ? 'ZH' : 'EN';
}
