// The chart module's option building (009_SolvaVel/js/option.js), fed what EChart passes.
import { test } from 'node:test';
import assert from 'node:assert/strict';
import { buildOption } from '../../009_SolvaVel/js/option.js';

// As LcViews.Options.StackedBar("year", ["netpresentvalue"]) writes it.
const stackedByYear = '{"lcc":{"chart":"stackedBar","category":"year","tableOnly":["netpresentvalue"],"series":"bar","stack":"total","horizontal":false},'
    + '"tooltip":{"trigger":"axis"},"legend":{"type":"scroll","bottom":0},"grid":{"containLabel":true,"bottom":40},"xAxis":{"type":"category"},"yAxis":{"type":"value"}}';

test('a pivoted table becomes stacked bar series, with colours, money unit and table-only columns left out', () => {
    const data = {
        columns: [
            { name: 'year', label: 'År', kind: 'Year', unit: null, family: null },
            { name: 'A__maintain', label: 'A · Vedligehold', kind: 'Number', unit: null, family: 'Money' },
            { name: 'A__netPresentValue', label: 'A · Nutidsværdi', kind: 'Number', unit: null, family: 'Money' },
            { name: 'B__maintain', label: 'B · Vedligehold', kind: 'Number', unit: null, family: 'Money' },
        ],
        rows: [[2026, 1500.5, 9, null], [2027, 2000, 9, 250]],
    };
    const option = buildOption(stackedByYear, data, { locale: 'da-DK', colors: { A__maintain: '#123456' }, moneyUnit: 'kr', animate: false });

    assert.equal(option.lcc, undefined);
    assert.deepEqual(option.xAxis.data, ['2026', '2027']);
    assert.deepEqual(option.series.map(s => [s.name, s.type, s.stack, s.data]),
        [['A · Vedligehold', 'bar', 'total', [1500.5, 2000]], ['B · Vedligehold', 'bar', 'total', [null, 250]]]);
    assert.equal(option.series[0].itemStyle.color, '#123456');
    assert.equal(option.yAxis.name, 'kr');
    assert.equal(option.series[0].tooltip.valueFormatter(1500.5).replace(/\s/g, ' '), '1.501 kr');
    assert.equal(option.animation, false);
    assert.deepEqual(option.legend, { type: 'scroll', bottom: 0 });
});

test('a stacked chart leaves the total out: neither its "sum" column nor its "Sum" row is stacked', () => {
    const option = buildOption(stackedByYear.replace('"year"', '"name"').replace('"netpresentvalue"', '"sum"'),
        { columns: [{ name: 'name', label: 'Navn', kind: 'Text' }, { name: 'a1_3', label: 'A1-3', kind: 'Number' },
            { name: 'b6', label: 'B6', kind: 'Number' }, { name: 'sum', label: 'Sum', kind: 'Number' }],
          rows: [['Vægge', 2, 3, 5], ['Tag', 1, 0, 1], ['Sum', 3, 3, 6]] });

    assert.deepEqual(option.xAxis.data, ['Vægge', 'Tag']);
    assert.deepEqual(option.series.map(s => [s.id, s.data]), [['a1_3', [2, 1]], ['b6', [3, 0]]]);
});

test('a diverging bar puts the categories on the vertical axis, first row on top', () => {
    const option = buildOption(stackedByYear.replace('"year"', '"alternative"').replace('"horizontal":false', '"horizontal":true')
        .replace('"xAxis":{"type":"category"},"yAxis":{"type":"value"}', '"xAxis":{"type":"value"},"yAxis":{"type":"category"}'),
        { columns: [{ name: 'alternative', label: 'Alternativ', kind: 'Text' }, { name: 'sum', label: 'Sum', kind: 'Number', unit: 'kg CO₂e', family: 'Co2' }],
          rows: [['A', -3], ['B', 4]] }, { locale: 'da-DK', moneyUnit: 'kr' });

    assert.deepEqual([option.yAxis.type, option.yAxis.inverse, option.yAxis.data], ['category', true, ['A', 'B']]);
    assert.deepEqual([option.xAxis.type, option.xAxis.name], ['value', 'kg CO₂e']);
});

test('an option that does not fit the table is refused with a reason', () => {
    const data = { columns: [{ name: 'name', label: 'Navn', kind: 'Text' }], rows: [['x']] };
    assert.throws(() => buildOption('{not json', data), /kan ikke læses/);
    assert.throws(() => buildOption(stackedByYear, data), /"year" findes ikke/);
    assert.throws(() => buildOption(stackedByYear.replace('"year"', '"name"'), data), /ingen talkolonner/);
});
