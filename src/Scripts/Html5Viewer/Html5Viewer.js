// The HTML5 viewer's page in its plainest form, on the element #ll-html5viewer that Html5ViewerRenderer writes
// (data-instance-id, data-backend). It shows the pages of the instance (Page, PageCount) with previous/next,
// drill-down into linked reports (TriggerPrint with isDrillDown) and back (Page with isBack), the report
// parameter form (InitReportParameters, RefreshReportParameter, TriggerPrint with reportParams), the export
// formats (TriggerExport, Download); it keeps the instance alive and removes it when the page is left.
(function () {
    'use strict';

    var root = document.getElementById('ll-html5viewer');
    var instanceId = root.getAttribute('data-instance-id');
    var backend = root.getAttribute('data-backend');
    var pageView = root.querySelector('.ll-page');
    var status = root.querySelector('.ll-status');
    var backButton = root.querySelector('.ll-back');
    var parameters = root.querySelector('.ll-parameters');
    var parameterForm = root.querySelector('.ll-parameters-form');
    var pageNum = 1;
    var pageCount = -1;
    var drillDownLevel = 0;

    function url(action, query) {
        return backend + action + '?instanceId=' + encodeURIComponent(instanceId) + (query || '');
    }

    function post(action, query, form) {
        var body = new URLSearchParams();
        Object.keys(form).forEach(function (key) { body.append(key, form[key]); });
        return fetch(url(action, query), { method: 'POST', body: body });
    }

    // Shows a page answer: the page, an error box (header error-message) or the aborted text.
    function show(response) {
        return response.text().then(function (text) {
            status.textContent = response.headers.get('Aborted') === 'True' ? root.getAttribute('data-text-aborted') : '';
            if (response.status === 410) {
                pageView.textContent = 'Gone';
                return;
            }
            if (response.headers.get('CurrentPage')) {
                pageNum = parseInt(response.headers.get('CurrentPage'), 10);
            }
            pageView.innerHTML = text;
            backButton.hidden = drillDownLevel === 0 && response.headers.get('EnableBackButton') !== 'True';
            root.querySelector('.ll-pagenum').textContent = pageNum;
            refreshPageCount();
        });
    }

    // PageCount answers "_n" once the job is finished, else the pages so far.
    function refreshPageCount() {
        fetch(url('PageCount')).then(function (r) { return r.text(); }).then(function (text) {
            text = text.replace(/"/g, '');
            pageCount = parseInt(text.replace('_', ''), 10);
            root.querySelector('.ll-pagecount').textContent = pageCount;
            if (text.charAt(0) !== '_') {
                setTimeout(refreshPageCount, 1000);
            }
        });
    }

    function loadPage(isBack) {
        return fetch(url('Page', '&pageNum=' + pageNum + '&isBack=' + (isBack ? 'true' : 'false'))).then(show);
    }

    function loadParameters() {
        return fetch(url('InitReportParameters')).then(function (r) { return r.text(); }).then(function (html) {
            parameterForm.innerHTML = html;
            parameters.hidden = html.length === 0;
        });
    }

    // "guid{:}value{-}guid{:}value"; the values of a multiple choice are joined with ";".
    function parameterValues() {
        var parts = [];
        parameterForm.querySelectorAll('[id^="rp_input_"]').forEach(function (input) {
            var value = input.multiple
                ? Array.prototype.filter.call(input.options, function (o) { return o.selected; }).map(function (o) { return o.value; }).join(';')
                : input.value;
            parts.push(input.getAttribute('data-rp-guid') + '{:}' + value);
        });
        return parts.join('{-}');
    }

    root.querySelector('.ll-prev').addEventListener('click', function () {
        if (pageNum > 1) {
            pageNum--;
            loadPage(false);
        }
    });

    root.querySelector('.ll-next').addEventListener('click', function () {
        if (pageCount < 0 || pageNum < pageCount) {
            pageNum++;
            loadPage(false);
        }
    });

    backButton.addEventListener('click', function () {
        drillDownLevel = Math.max(0, drillDownLevel - 1);
        loadPage(true).then(loadParameters);
    });

    pageView.addEventListener('click', function (e) {
        var row = e.target.closest('[data-drilldown]');
        if (row) {
            drillDownLevel++;
            pageNum = 1;
            post('TriggerPrint', '&data=' + encodeURIComponent(row.getAttribute('data-drilldown')) + '&pageNum=1&isDrillDown=true', { reportParams: '' })
                .then(show).then(loadParameters);
        }
    });

    root.querySelector('.ll-export').addEventListener('change', function (e) {
        var target = e.target.value;
        e.target.value = '';
        if (target) {
            status.textContent = root.getAttribute('data-text-export');
            fetch(url('TriggerExport', '&target=' + encodeURIComponent(target))).then(function (r) {
                status.textContent = '';
                if (r.headers.get('error-message')) {
                    return r.text().then(function (html) { pageView.innerHTML = html; });
                }
                window.location = url('Download', '&target=' + encodeURIComponent(target));
            });
        }
    });

    // A changed parameter refreshes the parameters that depend on it.
    parameterForm.addEventListener('change', function (e) {
        var input = e.target.closest('[id^="rp_input_"]');
        var block = e.target.closest('[data-rp-dependants]');
        if (!input || !block || !block.getAttribute('data-rp-dependants')) {
            return;
        }
        var selection = input.multiple
            ? Array.prototype.filter.call(input.options, function (o) { return o.selected; }).map(function (o) { return o.value; }).join('{-}')
            : input.value;
        fetch(url('RefreshReportParameter', '&rpId=' + encodeURIComponent(block.getAttribute('data-rp-guid')) + '&selection=' + encodeURIComponent(selection)))
            .then(function (r) { return r.text(); })
            .then(function (html) {
                var fresh = document.createElement('div');
                fresh.innerHTML = html;
                Array.prototype.slice.call(fresh.children).forEach(function (part) {
                    var old = document.getElementById(part.id);
                    if (old) {
                        old.replaceWith(part);
                    }
                });
            });
    });

    parameterForm.addEventListener('click', function (e) {
        if (e.target.closest('.ll-rp-submit')) {
            pageNum = 1;
            post('TriggerPrint', '&data=undefined&pageNum=1&isDrillDown=false', { reportParams: parameterValues() }).then(show);
        } else if (e.target.closest('.ll-rp-close')) {
            parameters.open = false;
        }
    });

    setInterval(function () { fetch(url('PreventViewerPrintCacheExpiration')); }, 5 * 60 * 1000);
    window.addEventListener('pagehide', function () { fetch(url('Cleanup'), { keepalive: true }); });

    loadPage(false).then(loadParameters);
})();
