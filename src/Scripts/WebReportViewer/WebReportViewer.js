// The browser report viewer in its plainest form: the custom element <ll-webreportviewer> with the attributes
// WebReportViewerRenderer writes (backendurl, defaultproject, customdata, auth_type, auth_token). It starts a
// viewer session (InitWRV), keeps it alive (TouchWRV), prints the default project and shows its pages with
// previous/next, its report parameters, drill-down into linked reports (with back) and the export list.
(function () {
    'use strict';

    class LlWebReportViewer extends HTMLElement {
        connectedCallback() {
            if (this._started) {
                return;
            }
            this._started = true;
            this.backendUrl = this.getAttribute('backendurl') || '/WebReportViewer/';
            if (this.backendUrl.charAt(this.backendUrl.length - 1) !== '/') {
                this.backendUrl += '/';
            }
            this.defaultProject = this.getAttribute('defaultproject') || '';
            this.customData = this.getAttribute('customdata') || '';
            this.authType = this.getAttribute('auth_type') || '';
            this.authToken = this.getAttribute('auth_token') || '';
            this.pageNumber = 1;
            this.innerHTML =
                '<div class="ll-toolbar" style="padding:4px;border-bottom:1px solid #ccc">' +
                '<button type="button" class="ll-back" hidden>Back</button> ' +
                '<button type="button" class="ll-prev">&lt;</button> <span class="ll-pageinfo"></span> ' +
                '<button type="button" class="ll-next">&gt;</button> ' +
                '<select class="ll-export"><option value="">Export</option></select></div>' +
                '<form class="ll-parameters" style="padding:4px" hidden></form>' +
                '<div class="ll-error" style="color:#b00000;padding:4px"></div>' +
                '<div class="ll-pages" style="padding:8px"></div>';
            this.querySelector('.ll-prev').addEventListener('click', () => this.showPage(this.pageNumber - 1));
            this.querySelector('.ll-next').addEventListener('click', () => this.showPage(this.pageNumber + 1));
            this.querySelector('.ll-back').addEventListener('click', () => this.back());
            this.querySelector('.ll-export').addEventListener('change', (e) => this.exportAs(e.target.value));
            this.querySelector('.ll-parameters').addEventListener('submit', (e) => { e.preventDefault(); this.applyParameters(); });
            this.querySelector('.ll-pages').addEventListener('click', (e) => {
                const row = e.target.closest('[data-drilldown]');
                if (row) {
                    this.drillDown(row.getAttribute('data-drilldown'));
                }
            });
            this.start().catch((error) => this.showError(error));
        }

        disconnectedCallback() {
            clearInterval(this._touch);
            if (this.instanceId) {
                fetch(this.url('Cleanup', { instanceId: this.instanceId }), { headers: this.headers(), keepalive: true });
            }
        }

        url(action, parameters) {
            return this.backendUrl + action + '?' + new URLSearchParams(parameters).toString();
        }

        headers(extra) {
            const headers = Object.assign({}, extra);
            if (this.authType === 'JWT' && this.authToken) {
                headers.Authorization = 'Bearer ' + this.authToken;
            }
            return headers;
        }

        async call(action, parameters, init) {
            const response = await fetch(this.url(action, parameters), Object.assign({ headers: this.headers() }, init));
            const text = await response.text();
            let value = null;
            try {
                value = text ? JSON.parse(text) : null;
            } catch (e) {
                value = text;
            }
            if (!response.ok) {
                throw new Error(value && value.Message ? value.Message : (action + ': ' + response.status));
            }
            return value;
        }

        showError(error) {
            this.querySelector('.ll-error').textContent = error ? (error.message || String(error)) : '';
        }

        async start() {
            const instance = await this.call('InitWRV', { projectName: this.defaultProject, customData: this.customData });
            this.instanceId = instance.InstanceID;
            this._touch = setInterval(() => this.call('TouchWRV', { instanceId: this.instanceId }), 60000);
            await this.showPage(1);
            await this.loadParameters();
            const groups = await this.call('GetExportTargets', { instanceId: this.instanceId }) || [];
            const select = this.querySelector('.ll-export');
            groups.forEach((group) => group.forEach((target) => select.add(new Option(target.Text, target.Format))));
        }

        render(page) {
            if (page.Aborted) {
                this.showError(new Error('The print was aborted.'));
                return;
            }
            this.showError(null);
            this.pageNumber = page.PageNumber;
            this.querySelector('.ll-pages').innerHTML = page.PageHtml || '';
            this.querySelector('.ll-back').hidden = !page.EnableBackButton;
        }

        async updatePageInfo() {
            const state = await this.call('PrintState', { instanceId: this.instanceId });
            this.pageCount = state.PageCount;
            this.querySelector('.ll-pageinfo').textContent = this.pageNumber + ' / ' + state.PageCount;
        }

        async showPage(pageNumber, isBack) {
            if (pageNumber < 1 || (this.pageCount && pageNumber > this.pageCount && !isBack)) {
                return;
            }
            try {
                this.render(await this.call('Page', { instanceId: this.instanceId, pageNum: pageNumber, isBack: !!isBack }));
                await this.updatePageInfo();
            } catch (error) {
                this.showError(error);
            }
        }

        async print(data, isDrillDown, parameters) {
            try {
                const page = await this.call('TriggerPrint', { instanceId: this.instanceId, data: data, pageNum: 1, isDrillDown: isDrillDown },
                    { method: 'POST', headers: this.headers({ 'Content-Type': 'application/json' }), body: JSON.stringify({ Parameters: parameters }) });
                this.render(page);
                await this.updatePageInfo();
            } catch (error) {
                this.showError(error);
            }
        }

        drillDown(data) {
            this.print(data, true, null);
        }

        async back() {
            await this.call('CancelPrint', { instanceId: this.instanceId, isDrillDown: true });
            await this.showPage(this.pageNumber, true);
            await this.loadParameters();
        }

        async loadParameters() {
            const form = this.querySelector('.ll-parameters');
            const parameters = await this.call('InitReportParameters', { instanceId: this.instanceId }) || [];
            form.innerHTML = '';
            form.hidden = parameters.length === 0;
            parameters.forEach((parameter) => {
                const label = document.createElement('label');
                label.textContent = parameter.Name + ' ';
                const select = document.createElement('select');
                select.name = parameter.Guid;
                select.add(new Option('', ''));
                parameter.Choices.forEach((choice) => select.add(new Option(choice.Value, choice.Key, false, choice.IsSelected)));
                select.addEventListener('change', () => this.refreshDependents(parameters, parameter, select.value));
                label.appendChild(select);
                form.appendChild(label);
                form.appendChild(document.createTextNode(' '));
            });
            const submit = document.createElement('button');
            submit.type = 'submit';
            submit.textContent = 'OK';
            form.appendChild(submit);
        }

        async refreshDependents(parameters, parent, selection) {
            for (const dependent of parameters.filter((p) => p.ParentGuid === parent.Guid)) {
                const choices = await this.call('RefreshReportParameter', { instanceId: this.instanceId, parameterId: dependent.Guid, selection: selection });
                const select = this.querySelector('.ll-parameters select[name="' + dependent.Guid + '"]');
                select.length = 1;
                (choices || []).forEach((choice) => select.add(new Option(choice.Value, choice.Key)));
            }
        }

        applyParameters() {
            const values = {};
            this.querySelectorAll('.ll-parameters select').forEach((select) => { values[select.name] = select.value; });
            this.print('undefined', false, JSON.stringify(values));
        }

        async exportAs(format) {
            if (!format) {
                return;
            }
            this.querySelector('.ll-export').value = '';
            try {
                await this.call('TriggerExport', { instanceId: this.instanceId, target: format, data: '' });
                window.location.href = this.url('Download', { instanceId: this.instanceId, target: format });
            } catch (error) {
                this.showError(error);
            }
        }
    }

    if (!customElements.get('ll-webreportviewer')) {
        customElements.define('ll-webreportviewer', LlWebReportViewer);
    }
})();
